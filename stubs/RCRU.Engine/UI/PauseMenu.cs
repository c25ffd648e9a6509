// Stand-in for the game engine's UI: a player's pause menu (resume, moves, character, options, save, exit to title with the game saved, world map; in the arena the exit-arena question), and the other in-game menus screens look for.
using System.Collections.Generic;
using Common;
using Pixel3D;
using RCRU.Engine.Controllers;

namespace RCRU.Engine.UI
{
	public class PauseMenu : ListMenuHost
	{
		private static readonly string[] StoryItems = { "Resume", "Moves list", "Characters", "Options", "Difficulty", "Save", "Exit to title", "World map" };
		private static readonly string[] ArenaItems = { "Resume", "Moves list", "Exit arena", "Exit to title" };
		private const int ExitArenaItem = 2;

		// Null once the player resumes: the game state then drops this menu.
		public new DrawableGameMenu gameMenu;
		public readonly PlayerController playerInControl;
		public readonly bool isPlayingInArena;
		private bool isModalActive, isModalDismissed, modalOnYes;
		private RCRUGameState gameState;

		public PauseMenu(PlayerController playerInControl, bool isPlayingInArena)
			: base(new DrawableGameMenu(), null, new Position(-40, 150, 0), 210, 138)
		{
			this.playerInControl = playerInControl;
			this.isPlayingInArena = isPlayingInArena;
			gameMenu = (DrawableGameMenu)base.gameMenu;
			gameMenu.host = this;
			gameMenu.Show(playerInControl.playerIndex);
		}

		// The exit-arena question: asked, answered (dismissed), and where the answer stands.
		public bool IsModalActive => isModalActive;
		public bool IsModalDismissed => isModalDismissed;
		public bool IsModalOnYes => isModalActive && modalOnYes;
		public bool IsModalOnNo => isModalActive && !modalOnYes;

		private string[] Items => isPlayingInArena ? ArenaItems : StoryItems;

		protected override string TitleSymbol => "Paused";

		protected override bool CanMove => !isModalActive;

		public override int GetCount(Definitions definitions) => Items.Length;

		protected override string GetLabel(int itemIndex, Definitions definitions, Language language) => Text(definitions, Items[itemIndex], language);

		protected override string GetValue(int itemIndex, Definitions definitions, Language language)
		{
			if (isModalActive && itemIndex == ExitArenaItem)
			{
				return Text(definitions, modalOnYes ? Symbols.Yes : Symbols.No, language);
			}
			return !isPlayingInArena && itemIndex == 4 ? Text(definitions, CurrentDifficulty.ToString(), language) : null;
		}

		private Difficulty CurrentDifficulty => gameState == null || gameState.fixedDifficulty == Difficulty.Count ? Difficulty.Normal : gameState.fixedDifficulty;

		public override void Update(IReadOnlyContext context, Definitions definitions)
		{
			gameState = context.GameState;
		}

		protected override void ChangeValue(IReadOnlyContext context, int itemIndex, int direction, IAudioPlayer audioPlayer)
		{
			if (isModalActive)
			{
				modalOnYes = !modalOnYes;
			}
			else
			{
				gameState = context.GameState;
				int count = (int)Difficulty.Count;
				gameState.fixedDifficulty = (Difficulty)(((int)CurrentDifficulty + direction + count) % count);
			}
		}

		public override bool SelectItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
		{
			var gameState = context.GameState;
			if (isModalActive)
			{
				isModalActive = false;
				isModalDismissed = true;
				var updateContext = context as UpdateContext;
				// Yes leaves the arena for the game-setup room.
				if (modalOnYes && updateContext != null)
				{
					gameState.SetAsCurrentLevel(definitions.levels[Levels.Level.GameSetupPath], Symbols.DefaultSpawn, updateContext);
				}
				return false;
			}
			switch (Items[itemIndex])
			{
				case "Resume":
					gameMenu = null;
					return false;
				case "Moves list":
					OpenHost(new MovesListMenu(base.gameMenu, this));
					return false;
				case "Characters":
					var characterSelect = new CharacterSelectMenu(context, gameState, 1, (byte)playerInControl.playerIndex, gameState.gameType, base.gameMenu, false, null, playerInControl.unlockCollection);
					characterSelect.SetCharacterLocal(0, new Unlocks.SelectedCharacter(gameState.GetPlayerIncludeInactive(playerInControl.playerIndex).Type), CharacterSelectMenu.SlotState.Selecting);
					OpenHost(characterSelect);
					return false;
				case "Options":
					OpenHost(new Options.OptionsMenu(base.gameMenu, new Position(-174, 190, 0), false));
					return false;
				case "Exit arena":
					isModalActive = true;
					isModalDismissed = false;
					modalOnYes = false;
					return true;
				case "World map":
					OpenHost(new WorldMapMenu(base.gameMenu, this, gameState));
					return false;
				case "Difficulty":
					return false;
				case "Exit to title":
					LocalData.SaveGame.SaveLocally(context, gameState, definitions);
					break;
			}
			return true;
		}

		public override bool CancelItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
		{
			if (isModalActive)
			{
				isModalActive = false;
				isModalDismissed = true;
			}
			else
			{
				gameMenu = null;
			}
			return false;
		}
	}

	public class MovesListMenu : ListMenuHost
	{
		public MovesListMenu(GameMenu gameMenu, IGameMenuHost parent) : base(gameMenu, parent, new Position(-40, 150, 0), 210, 125)
		{
		}

		protected override string TitleSymbol => "Moves list";

		public override int GetCount(Definitions definitions) => PlayerButton.Use - PlayerButton.Punch + 1;

		protected override string GetLabel(int itemIndex, Definitions definitions, Language language) => Text(definitions, (PlayerButton.Punch + itemIndex).ToString(), language);
	}

	public class AchievementsListMenu
	{
	}

	// The story's levels, the one being played marked.
	public class WorldMapMenu : ListMenuHost
	{
		private readonly List<Levels.Level> levels = new List<Levels.Level>();
		private readonly Levels.Level current;

		public WorldMapMenu(GameMenu gameMenu, IGameMenuHost parent, RCRUGameState gameState) : base(gameMenu, parent, new Position(-40, 150, 0), 210, 125)
		{
			current = gameState.currentLevel;
			foreach (Levels.Level level in gameState.definitions.levels.Values)
			{
				if (level.path.StartsWith("levels\\") && level != gameState.definitions.VeryBoringLevel)
				{
					levels.Add(level);
				}
			}
		}

		protected override string TitleSymbol => "World map";

		public override int GetCount(Definitions definitions) => levels.Count;

		protected override string GetLabel(int itemIndex, Definitions definitions, Language language) => Text(definitions, levels[itemIndex].path.Substring(levels[itemIndex].path.IndexOf('\\') + 1), language);

		protected override string GetValue(int itemIndex, Definitions definitions, Language language) => levels[itemIndex] == current ? Text(definitions, "You are here", language) : null;

		protected override bool IsAdjustable(int itemIndex) => false;
	}

	public class PopUpMenu
	{
		public string tutorialSymbol;
	}
}
