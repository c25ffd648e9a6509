namespace RCRU.Engine
{
	public class RainDrops
	{
	}
}
