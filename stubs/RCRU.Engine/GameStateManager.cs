namespace RCRU.Engine
{
	public class GameStateManager
	{
	}
}
