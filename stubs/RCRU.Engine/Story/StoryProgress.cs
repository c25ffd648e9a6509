// Stand-in for the RCRU engine: how far a save game's story has gone (kept and saved, not scripted).
using RCRU.Engine.Levels;

namespace RCRU.Engine.Story
{
	public class StoryProgress
	{
		public byte Act;
		public bool wonAndResetStory;
		public bool wonTheGame;
		public Clock clock = new Clock();
		public WantedLevel wantedLevel;
		public WantedFor wantedFor;
		public Levels.Level lastLevel;
		public string lastLevelTargetSpawn;
		public int baseDestructStartedAt = -1, studyBreakStartedAt = -1, subwayTripStartedAt = -1;
		public bool aboboBrokeThroughEmptyClassroom, arrivedAtAutoShopInsideInAct1;

		public bool WonTheGameOrNewGamePlus
		{
			get { return wonTheGame || wonAndResetStory; }
		}

		public void SetAct1Conditions()
		{
			if (Act < 1)
			{
				Act = 1;
			}
		}
	}
}
