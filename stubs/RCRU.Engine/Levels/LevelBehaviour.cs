// Stand-in for the RCRU engine: what runs a level each frame (here: the arena's start-up captions and clock; no story scripting).
using Common;
using Pixel3D;
using Pixel3D.Animations;
using RCRU.Engine.Actors;
using RCRU.Engine.UI;

namespace RCRU.Engine.Levels
{
	public class LevelBehaviour
	{
		public Level level;
		public RCRUGameState gameState;
		public WeatherType weatherType;
		public int currentScenarioStep;
		public int hidingTicks;
		public GameMenu popupMenu;
		public int popUpPlayerIndex = -1;
		protected int ticks;

		public virtual bool IsTvMenu
		{
			get { return false; }
		}

		public virtual bool IsMenuLevel
		{
			get { return false; }
		}

		public virtual bool NoPlayers
		{
			get { return false; }
		}

		public bool IsArena
		{
			get { return level != null && level.IsDefinedAsAnArena; }
		}

		public ArenaState arenaState
		{
			get { return gameState != null && (IsArena || gameState.gameType == GameType.Arena) ? gameState.arenaState : null; }
		}

		public virtual void Update(UpdateContext context)
		{
			ticks++;
			if (!IsArena)
			{
				return;
			}
			var arena = gameState.arenaState;
			if (ticks == 1)
			{
				currentScenarioStep = 1;
				arena.timeRemaining = arena.timeLimit;
			}
			else if (ticks == 120)
			{
				currentScenarioStep = 2;
			}
			else if (ticks == 180)
			{
				currentScenarioStep = 0;
			}
			if (currentScenarioStep != 1 && arena.timeRemaining > 0)
			{
				arena.timeRemaining--;
			}
		}

		public virtual void DrawTvMenu(CustomDrawContext drawContext)
		{
		}

		public virtual void DrawOverlays(CustomDrawContext drawContext)
		{
		}

		public bool TryGetShimPosition(int index, Shim shim, out Position position)
		{
			position = shim.Position;
			return true;
		}

		public virtual bool TryGetMarqueePosition(CustomDrawContext drawContext, Definitions definitions, Language language, out Position anchor)
		{
			anchor = Position.Zero;
			return false;
		}

		public static Character GetFirstPlayer(UpdateContext context)
		{
			foreach (Character player in context.GameState.GetAllPlayers(true))
			{
				return player;
			}
			return null;
		}

		public static Character PickUnlockedCpuPlayer(IReadOnlyContext context, AnimationSet animationSet, Language language)
		{
			return new Character(Unlocks.SelectedCharacter.GetCharacterType(animationSet, CharacterType.Alex), 0, animationSet, null) { team = Team.Evil };
		}
	}
}
