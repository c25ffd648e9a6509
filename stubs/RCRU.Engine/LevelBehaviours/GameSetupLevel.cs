// Stand-in for the RCRU engine: the game-setup room of a network game - a menu level running the game setup menu, which players drop into and out of.
using RCRU.Engine.UI;

namespace RCRU.Engine.LevelBehaviours
{
	public class GameSetupLevel : MenuLevel
	{
		public bool ignoreExitModalForOneTick;

		public override bool SupportsDropIns
		{
			get { return true; }
		}

		public override void Update(UpdateContext context)
		{
			ignoreExitModalForOneTick = false;
			if (gameMenu == null)
			{
				var menu = new DrawableGameMenu();
				menu.host = new GameSetupMenu(context, menu);
				gameMenu = menu;
			}
			base.Update(context);
		}

		protected override void HandleMenuInput(UpdateContext context)
		{
			var setupMenu = gameMenu.host as GameSetupMenu;
			if (setupMenu != null && setupMenu.warningModal.playerIndex > -1)
			{
				setupMenu.warningModal.HandleInput(context, context.Definitions, context.audioPlayer, context.loc);
				ignoreExitModalForOneTick = true;
				return;
			}
			base.HandleMenuInput(context);
		}
	}
}
