// Stand-in for the RCRU engine: tells local contexts whether this game instance is in a network game.
namespace RCRU.Engine
{
	public class InstanceNetworkDetector
	{
		private readonly RCRUGame game;

		public InstanceNetworkDetector(RCRUGame game)
		{
			this.game = game;
		}

		public bool IsNetworkGame
		{
			get { return game != null && game.IsNetworkGame; }
		}
	}
}
