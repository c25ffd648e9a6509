// Stand-in for the RCRU engine: which local controllers (one bit each) are being used by players.
namespace RCRU.Engine
{
	public class ControllerUsage
	{
		public int playerBits;
	}
}
