// Stand-in for the game engine's audio cue: a named cue whose sounds are SafeSoundEffects.
namespace RCRU.Engine.Audio
{
	public class Cue
	{
		public readonly string friendlyName;
		public readonly SafeSoundEffect[] sounds;

		public Cue(string friendlyName)
		{
			this.friendlyName = friendlyName;
			sounds = new[] { new SafeSoundEffect(friendlyName) };
		}
	}
}
