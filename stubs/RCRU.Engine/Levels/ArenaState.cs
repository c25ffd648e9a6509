namespace RCRU.Engine.Levels
{
	public class ArenaState
	{
	}
}
