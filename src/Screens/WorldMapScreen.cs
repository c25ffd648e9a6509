// The game's world map screen, opened from the pause screen while a player's pause menu shows the world map menu; it hands back to the pause screen once the menu moves on.
using Pixel3D;
using RCRU.Engine;
using RCRU.Engine.Controllers;
using RCRU.Engine.UI;

namespace RCRU.Screens
{
	internal class WorldMapScreen : LocalScreen
	{
		private readonly LocalScreen parent;
		private readonly WorldMapMenu menu;
		private readonly int playerIndex;

		public WorldMapScreen(UIContext uiContext, RCRUGame game, LocalScreen parent, WorldMapMenu menu, int playerIndex)
			: base(uiContext, game)
		{
			this.parent = parent;
			this.menu = menu;
			this.playerIndex = playerIndex;
		}

		protected override void UpdateScreen(GameMenu gameMenu)
		{
			base.UpdateScreen(gameMenu);
			if (IsExiting)
				return;

			var player = localContext.GetPlayerIncludeInactive(playerIndex)?.controller as PlayerController;
			var focus = player == null ? null : game.gameStateManager.GameState.GetPauseMenuControlledBy(player);
			if (focus == null || focus.gameMenu == null || !ReferenceEquals(focus.gameMenu.host, menu))
			{
				parent.Reset(gameMenu);
				ScreenManager.AddScreen(parent, null);
				ExitScreen();
			}
		}

		protected override void DrawScreen(DrawableGameMenu gameMenu)
		{
			Draw(blankScreen.CurrentFrame, Position.Zero);
			if (gameMenu != null && gameMenu.host == menu)
				gameMenu.Draw(DrawContext, !IsExiting);
			base.DrawScreen(gameMenu);
		}
	}
}
