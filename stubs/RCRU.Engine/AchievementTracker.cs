// Stand-in for the game engine's achievement tracker: which local players earn achievements, kept in its store.
namespace RCRU.Engine
{
	public class AchievementTracker
	{
		public readonly AchievementStore storage = new AchievementStore();
		public readonly bool easyAchievements;
		public uint localPlayerBits;

		public AchievementTracker(bool easyAchievements)
		{
			this.easyAchievements = easyAchievements;
		}

		public void SetLocalPlayerBits(uint bits)
		{
			localPlayerBits = bits;
		}
	}
}
