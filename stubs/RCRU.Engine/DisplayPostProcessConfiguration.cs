namespace RCRU.Engine
{
	public class DisplayPostProcessConfiguration
	{
	}
}
