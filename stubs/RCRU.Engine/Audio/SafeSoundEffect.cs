// Stand-in for the game engine's sound effect wrapper: the master and effect volumes, and a named sound (no sound asset).
using System;

namespace RCRU.Engine.Audio
{
	public class SafeSoundEffect
	{
		private static float masterVolume = 1f;
		private static float soundEffectVolume = 1f;

		public static float MasterVolume
		{
			get { return masterVolume; }
			set { masterVolume = Math.Clamp(value, 0f, 1f); }
		}

		public static float SoundEffectVolume
		{
			get { return soundEffectVolume; }
			set { soundEffectVolume = Math.Clamp(value, 0f, 1f); }
		}

		public readonly string name;

		public SafeSoundEffect(string name)
		{
			this.name = name;
		}
	}
}
