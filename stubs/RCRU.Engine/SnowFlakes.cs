namespace RCRU.Engine
{
	public class SnowFlakes
	{
	}
}
