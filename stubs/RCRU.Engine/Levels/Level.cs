namespace RCRU.Engine.Levels
{
	public class Level
	{
	}
}
