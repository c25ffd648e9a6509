namespace RCRU.Engine
{
	public class AchievementTracker
	{
	}
}
