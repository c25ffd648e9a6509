// Stand-in for the game engine's audio player: plays sound cues and menu music by cue name.
using RCRU.Engine.Audio;

namespace RCRU.Engine
{
	public interface IAudioPlayer
	{
		void PlayCueGlobal(string cueName, Actor source = null);
		void PlayMenuMusic(string cueName, bool loop = true, bool resume = false);
	}

	public class LocalAudioPlayer : IAudioPlayer
	{
		private readonly Definitions definitions;

		public LocalAudioPlayer(Definitions definitions)
		{
			this.definitions = definitions;
		}

		public void PlayCueGlobal(string cueName, Actor source = null)
		{
			if (!string.IsNullOrEmpty(cueName))
			{
				SoundEffectManager.Play(definitions.GetSound(definitions.GetCue(cueName), 0));
			}
		}

		public void PlayCueGlobalLooped(string cueName)
		{
			PlayCueGlobal(cueName);
		}

		public void PlayMenuMusic(string cueName, bool loop = true, bool resume = false)
		{
			MusicManager.SetMenuMusic(definitions.GetSound(definitions.GetCue(cueName), 0), loop, resume);
		}
	}
}
