// Stand-in for the RCRU engine: the story's time of day, and why the police want the players.
namespace RCRU.Engine.Story
{
	public class Clock
	{
		public const int FramesPerMinute = 60;

		public byte hours = 8, minutes;
		private int frames;

		public bool IsDay
		{
			get { return hours >= 6 && hours < 18; }
		}

		public void Tick()
		{
			if (++frames < FramesPerMinute)
			{
				return;
			}
			frames = 0;
			if (++minutes == 60)
			{
				minutes = 0;
				hours = (byte)((hours + 1) % 24);
			}
		}
	}

	public enum WantedFor : byte
	{
		NotWanted,
		Fighting,
		Vandalism,
		Theft,
		Trespassing,
		Assault,
		Loitering,
		Littering,
	}
}
