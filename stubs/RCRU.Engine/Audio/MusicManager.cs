// Stand-in for the game engine's music player: keeps the music volume and which menu or game music is current (nothing is heard).
using System;

namespace RCRU.Engine.Audio
{
	public static class MusicManager
	{
		private static float volume = 1f;
		private static SafeSoundEffect menuMusic, gameMusic;

		public static float Volume
		{
			get { return volume; }
			set { volume = Math.Clamp(value, 0f, 1f); }
		}

		public static void SetMenuMusic(SafeSoundEffect music, bool loop, bool resume)
		{
			menuMusic = music;
		}

		public static void SetGameMusic(SafeSoundEffect music, bool loop, bool resume)
		{
			gameMusic = music;
		}

		public static void Update(TimeSpan elapsed)
		{
		}
	}
}
