// Stand-in for the game engine's achievement store: tells listeners of achievements earned (none are earned here).
using System;

namespace RCRU.Engine
{
	public class AchievementStore
	{
		public event Action<string> ReceiveAchievement;

		public void Update()
		{
		}
	}
}
