// Stand-in for the game engine's fade director: fades the game view out while a teleport is pending and back in after.
namespace RCRU.Engine
{
	public class FadeDirector
	{
		private const int MaxFadeLevel = 4, TicksPerLevel = 4;

		private int fadeTicks;

		public int FadeLevel => fadeTicks / TicksPerLevel;

		public void Update(RCRUGameState state)
		{
			bool fadeOut = state != null && state.HasPendingTeleport;
			fadeTicks = System.Math.Max(0, System.Math.Min(MaxFadeLevel * TicksPerLevel, fadeTicks + (fadeOut ? 1 : -1)));
		}
	}
}
