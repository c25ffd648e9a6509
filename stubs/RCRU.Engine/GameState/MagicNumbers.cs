// Stand-in for the RCRU engine: the numbers that open the game's packed data files.
namespace RCRU.Engine
{
	public static class MagicNumbers
	{
		public const int Textures = 0x52435458;
	}
}
