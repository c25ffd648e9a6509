// Stand-in for the game engine's sound effect slots: counts the sounds started each frame (nothing is heard).
namespace RCRU.Engine.Audio
{
	public static class SoundEffectManager
	{
		private static int started;

		public static int UsedSlots { get; private set; }

		internal static void Play(SafeSoundEffect sound)
		{
			if (sound != null && SafeSoundEffect.MasterVolume * SafeSoundEffect.SoundEffectVolume > 0)
			{
				started++;
			}
		}

		public static void Update()
		{
			UsedSlots = started;
			started = 0;
		}

		public static void RollOffCurrentSounds()
		{
			started = 0;
			UsedSlots = 0;
		}
	}
}
