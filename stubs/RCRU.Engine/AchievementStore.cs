namespace RCRU.Engine
{
	public class AchievementStore
	{
	}
}
