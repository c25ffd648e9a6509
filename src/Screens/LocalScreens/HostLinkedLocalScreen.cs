using Microsoft.Xna.Framework;
using RCRU.Engine;
using RCRU.Engine.Controllers;
using RCRU.Engine.UI;

namespace RCRU.Screens
{
	/// <summary>
	/// Local screen bound to one player's pause menu whose host is a T; when that binding breaks it
	/// hands control back to the parent screen.
	/// </summary>
	abstract class HostLinkedLocalScreen<T> : LocalScreen
		where T : IGameMenuHost
	{
		protected readonly LocalScreen parent;
		protected readonly int playerIndex;
		protected DrawableGameMenu localHost;

		protected abstract void Initialize();

		protected HostLinkedLocalScreen(
			UIContext uiContext,
			RCRUGame game,
			LocalScreen parent,
			int playerIndex,
			T menu
		) : base(uiContext, game)
		{
			localHost = new DrawableGameMenu();
			localHost.drawAllCarets = true;
			this.parent = parent;
			this.playerIndex = playerIndex;

			localHost.host = menu;
		}

		public override void Reset(GameMenu gameMenu)
		{
			base.Reset(gameMenu);

			// Runs after the base reset and before Show, so the subclass is set up before the menu
			// is shown to this player.
			Initialize();

			localHost.Show(playerIndex);
		}

		/// <summary>
		/// Make sure that this local screen's host remains the network menu
		/// to maintain its one-to-one mapping with the local screen.
		/// If it's gone, the local screen needs to be popped.
		/// </summary>
		/// <param name="gameMenu"></param>
		/// <returns>True if the host is still linked.
		/// False to indicate that the screen there is forcefully popped.</returns>
		protected bool SetHostOrForceExit(GameMenu gameMenu)
		{
			// A direct cast: a controller that is not a PlayerController throws here instead of
			// reaching the null check.
			var player = (PlayerController)localContext.GetPlayerIncludeInactive(playerIndex).controller;

			if (player == null)
			{
				//The player's controller has become null.
				ForceExit(gameMenu);
				return false;
			}

			var gameState = game.gameStateManager.GameState;

			var focus = gameState.GetPauseMenuControlledBy(player);

			if (focus == null || focus.gameMenu == null)
			{
				ForceExit(gameMenu);
				return false;
			}

			if (!(focus.gameMenu.host is T))
			{
				//Focus on another menu. Not this one.
				ForceExit(gameMenu);
				return false;
			}

			//NOTE: It would be wrong to reset here.
			//If we did this, you would become stuck on any deeper menu.
			localHost.host = focus.gameMenu.host;

			return true;
		}

		protected virtual void ForceExit(GameMenu gameMenu)
		{
			// ForceExit can be reached again while exiting; this guard keeps the parent from being
			// reset and added twice.
			if (IsExiting)
			{
				return;
			}
			//NOTE: If this is through a timer, it's because the menu is about to be closed.
			parent.Reset(gameMenu);
			this.ScreenManager.AddScreen(parent, null);

			ExitScreen();
		}
	}
}
