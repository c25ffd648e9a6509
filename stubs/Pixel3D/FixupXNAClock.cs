// Stand-in for the Pixel3D engine: the fix for XNA's game clock; MonoGame keeps its fixed time step itself, so there is nothing to correct.
using Microsoft.Xna.Framework;

namespace Pixel3D
{
	public class FixupXNAClock
	{
		private readonly Game game;
		private bool stopped;

		public FixupXNAClock(Game game)
		{
			this.game = game;
		}

		public void Update()
		{
		}

		public void EmergencyStop()
		{
			stopped = true;
		}
	}
}
