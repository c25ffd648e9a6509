using RCRU.Engine;
using RCRU.Engine.UI.Options;

namespace RCRU.Screens
{
	/// <summary>
	/// Hands the graphics settings menu the game's post-process configurations ("retrosity").
	/// </summary>
	internal class GamePostProcessProvider : IPostProcessProvider
	{
		private readonly RCRUGame game;

		public GamePostProcessProvider(RCRUGame game)
		{
			this.game = game;
		}

		/// <summary>
		/// Count is the number of built-in configurations. A retrosity value is passed to the game
		/// unchanged.
		/// </summary>
		public int Count => DisplayPostProcessConfiguration.builtIn.Count;

		public void ApplyPostProcess(sbyte retrosity)
		{
			game.ApplyPostProcessChanges(retrosity);
		}
	}
}
