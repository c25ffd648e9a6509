namespace RCRU.Engine.LevelBehaviours
{
	public class GameSetupLevel
	{
	}
}
