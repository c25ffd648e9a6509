// Stand-in for the RCRU engine: a level that is a menu (drawn on the TV), its drop-in states, and the other kinds of level behaviour the game tests for.
using fwd.rollback;
using RCRU.Engine.Levels;
using RCRU.Engine.UI;

namespace RCRU.Engine.LevelBehaviours
{
	public static class DropInState
	{
		public const byte None = 0, ReadyToDrop = 1, ReadyToJoin = 2;
	}

	public interface IAmFullScreen
	{
	}

	public class MenuLevel : LevelBehaviour
	{
		public readonly byte[] dropInStates = new byte[4];
		public GameMenu gameMenu;

		public virtual bool SupportsDropIns
		{
			get { return false; }
		}

		public override bool IsMenuLevel
		{
			get { return true; }
		}

		public override bool IsTvMenu
		{
			get { return gameMenu != null; }
		}

		public override bool NoPlayers
		{
			get { return true; }
		}

		public override void Update(UpdateContext context)
		{
			base.Update(context);
			// No input in the first frame: the press that brought the game here is not for this menu.
			if (gameMenu != null)
			{
				if (ticks > 1)
				{
					HandleMenuInput(context);
				}
				gameMenu.Update(context, context.Definitions);
			}
			if (!SupportsDropIns || gameState.networkedGame)
			{
				return;
			}
			var players = gameState.GetAllPlayers(true);
			for (int i = 0; i < 4; i++)
			{
				var input = context.AllPlayerInputs[i];
				if (players[i] == null && input.WentDown(PlayerButton.Start))
				{
					dropInStates[i] = DropInState.ReadyToJoin;
				}
				else if (players[i] != null && (input.WentDown(PlayerButton.Grab) || input.WentDown(PlayerButton.Kick)))
				{
					dropInStates[i] = DropInState.ReadyToDrop;
				}
			}
		}

		protected virtual void HandleMenuInput(UpdateContext context)
		{
			gameMenu.HandleInput(context, context.Definitions, context.audioPlayer, context.loc);
		}

		public override void DrawTvMenu(CustomDrawContext drawContext)
		{
			var menu = gameMenu as DrawableGameMenu;
			if (menu != null)
			{
				menu.Draw(drawContext, true, true, true);
			}
		}

		public void PlayerDidLeave(UpdateContext context, int playerIndex)
		{
			dropInStates[playerIndex] = DropInState.None;
		}
	}

	public class CutsceneBehaviour : LevelBehaviour
	{
	}

	public class ShopBehaviour : LevelBehaviour
	{
	}
}
