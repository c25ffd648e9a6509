// Stand-in for the game engine's game setup menu: story or arena, characters, and for the arena teams, time, arena and CPU players; Start readies the game (the arena needs two fighters).
using System.Collections.Generic;
using Common;
using Pixel3D;
using Pixel3D.Animations;
using RCRU.Engine.Actors;
using RCRU.Engine.LevelBehaviours;
using RCRU.Engine.LocalData;
using RCRU.Engine.Unlocks;

namespace RCRU.Engine.UI
{
	public class GameSetupMenu : ListMenuHost
	{
		private static readonly string[] Items = { "Game", "Characters", "Teams", "Time limit", Symbols.Arena, "CPU 1", "CPU 2", "CPU 3", "CPU 4", "Start" };
		private const int CharactersItem = 1, ArenaItem = 4, FirstCpuItem = 5, StartItem = 9;
		private static readonly int?[] TimeLimits = { 60 * 60, 99 * 60, 180 * 60, null };

		protected readonly GameMenu parentMenu;
		protected GameType gameType;
		protected Language language;
		protected readonly Character[] cpuPlayers = new Character[4];
		protected bool canSelectCpuPlayer = true, selectingTeam;
		private RCRUGameState gameState;

		// Shown over the menu when Start cannot start; while shown it takes the input.
		public readonly DrawableGameMenu warningModal = new DrawableGameMenu();

		public GameSetupMenu(IReadOnlyContext context, GameMenu parentMenu)
			: base(parentMenu, null, new Position(-150, 190, 0), 300, 160)
		{
			this.parentMenu = parentMenu;
			gameState = context.GameState;
			gameType = gameState.gameType;
			language = context.Language;
			for (int i = 0; i < 4; i++)
			{
				cpuPlayers[i] = gameState.arenaState.GetCpuPlayer(gameState, i);
			}
			warningModal.host = new WarningModal(warningModal);
		}

		public bool ReadyToStart { get; private set; }

		public bool ShouldDropOut => !ReadyToStart;

		public ArenaState ArenaState => gameState.arenaState;

		protected override string TitleSymbol => "Game setup";

		public virtual DialogueManager GetDialogueManager(IReadOnlyContext context) => null;
		public virtual void SelectCharacters(IReadOnlyContext context, int initiatedByPlayerIndex) { }
		public virtual void SelectCpuCharacter(IReadOnlyContext context, int initiatedByPlayerIndex, int actualPlayerIndex, Character cpuPlayer) { }
		public virtual void SelectArena(IReadOnlyContext context, int initiatedByPlayerIndex) { }
		public virtual void FilterNonStoryCharacters(IReadOnlyContext context) { }

		public virtual void SetCpuPlayer(IReadOnlyContext context, byte i, CharacterType characterType, AnimationSet animationSet)
		{
			cpuPlayers[i] = Levels.LevelBehaviour.PickUnlockedCpuPlayer(context, animationSet, language);
		}

		public override int GetCount(Definitions definitions) => Items.Length;

		private bool IsArena => gameType == GameType.Arena;

		private bool HasHuman(int slot) => gameState.GetPlayerIncludeInactive(slot) != null;

		protected override bool IsEnabled(int itemIndex)
		{
			if (itemIndex < 2 || itemIndex == StartItem)
			{
				return true;
			}
			return IsArena && (itemIndex < FirstCpuItem || !HasHuman(itemIndex - FirstCpuItem));
		}

		protected override bool IsAdjustable(int itemIndex) => itemIndex != CharactersItem;

		public override void Update(IReadOnlyContext context, Definitions definitions)
		{
			gameState = context.GameState;
			warningModal.Update(context, definitions);
		}

		protected override string GetLabel(int itemIndex, Definitions definitions, Language language) => Text(definitions, Items[itemIndex], language);

		protected override string GetValue(int itemIndex, Definitions definitions, Language language)
		{
			switch (itemIndex)
			{
				case 0:
					return Text(definitions, IsArena ? Symbols.Arena : Symbols.Story, language);
				case CharactersItem:
					var names = new List<string>();
					foreach (Character player in gameState.GetAllPlayers(true))
					{
						names.Add(player.Name);
					}
					return string.Join(", ", names);
				case 2:
					return IsArena ? OnOff(definitions, ArenaState.teamIndices[1] == ArenaState.teamIndices[0], language) : null;
				case 3:
					return IsArena ? (ArenaState.timeLimit.HasValue ? (ArenaState.timeLimit.Value / 60).ToString() : "-") : null;
				case ArenaItem:
					return IsArena ? ArenaSelectMenu.Name(ArenaLevel, definitions, language) : null;
			}
			if (itemIndex >= FirstCpuItem && itemIndex < StartItem && IsArena)
			{
				int slot = itemIndex - FirstCpuItem;
				return HasHuman(slot) ? "P" + (slot + 1) : cpuPlayers[slot] != null ? cpuPlayers[slot].Name : OnOff(definitions, false, language);
			}
			return null;
		}

		private Levels.Level ArenaLevel => gameState.lastArenaLevel ?? ArenaSelectMenu.Arenas(gameState.definitions)[0];

		protected override void ChangeValue(IReadOnlyContext context, int itemIndex, int direction, IAudioPlayer audioPlayer)
		{
			switch (itemIndex)
			{
				case 0:
					gameType = IsArena ? GameType.Story : GameType.Arena;
					if (!IsArena)
					{
						FilterNonStoryCharacters(context);
					}
					EnsureLevelIsCorrect(context, true);
					break;
				case 2:
					bool teams = ArenaState.teamIndices[1] != ArenaState.teamIndices[0];
					for (byte i = 0; i < 4; i++)
					{
						ArenaState.teamIndices[i] = teams ? (byte)(i / 2) : i;
					}
					break;
				case ArenaItem:
					var arenas = ArenaSelectMenu.Arenas(context.Definitions);
					gameState.lastArenaLevel = arenas[(arenas.IndexOf(ArenaLevel) + direction + arenas.Count) % arenas.Count];
					break;
				case 3:
					int index = System.Array.IndexOf(TimeLimits, ArenaState.timeLimit);
					ArenaState.timeLimit = TimeLimits[((index < 0 ? 0 : index) + direction + TimeLimits.Length) % TimeLimits.Length];
					break;
				default:
					int slot = itemIndex - FirstCpuItem;
					if (slot >= 0 && slot < 4 && IsEnabled(itemIndex))
					{
						if (cpuPlayers[slot] == null)
						{
							var character = new SelectedCharacter(CharacterType.Alex);
							SetCpuPlayer(context, (byte)slot, character.characterType, character.GetAnimationSet(context.Definitions));
							ArenaState.slotStates[slot] = ArenaState.SlotCpu;
						}
						else
						{
							cpuPlayers[slot] = null;
							ArenaState.slotStates[slot] = ArenaState.SlotEmpty;
						}
					}
					break;
			}
		}

		public override bool SelectItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
		{
			if (!IsEnabled(itemIndex))
			{
				audioPlayer?.PlayCueGlobal(CueName.NavNegativeSound);
				return false;
			}
			switch (itemIndex)
			{
				case CharactersItem:
					SelectCharacters(context, playerIndex);
					break;
				case ArenaItem:
					SelectArena(context, playerIndex);
					break;
				case StartItem:
					Start(context, playerIndex);
					break;
				default:
					if (itemIndex >= FirstCpuItem)
					{
						int slot = itemIndex - FirstCpuItem;
						ArenaState.slotStates[slot] = ArenaState.SlotCpu;
						SelectCpuCharacter(context, playerIndex, slot, cpuPlayers[slot]);
					}
					else
					{
						ChangeValue(context, itemIndex, 1, audioPlayer);
					}
					break;
			}
			return true;
		}

		// The game-setup room's own menu stays shown: the game asks there whether to leave (RCRUGame.TryInvokeModal).
		public override bool CancelItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
			=> !(context.GameState.currentLevelBehaviour is GameSetupLevel level && level.gameMenu == parentMenu);

		private void Start(IReadOnlyContext context, int playerIndex)
		{
			int fighters = 0;
			for (int i = 0; i < 4; i++)
			{
				bool human = HasHuman(i), cpu = !human && cpuPlayers[i] != null && ArenaState.slotStates[i] == ArenaState.SlotCpu;
				ArenaState.slotStates[i] = human ? ArenaState.SlotPlayer : cpu ? ArenaState.SlotCpu : ArenaState.SlotEmpty;
				ArenaState.cpuPlayers[i] = cpu ? cpuPlayers[i] : null;
				fighters += human || cpu ? 1 : 0;
			}
			if (IsArena && fighters < 2)
			{
				warningModal.Show(playerIndex < 0 ? 0 : playerIndex);
				return;
			}
			EnsureLevelIsCorrect(context, true, true);
			ReadyToStart = true;
		}

		public void EnsureLevelIsCorrect(IReadOnlyContext context, bool force = false)
		{
			EnsureLevelIsCorrect(context, force, false);
		}

		// The level behind the setup follows the game type; in the network setup room it changes only on Start.
		private void EnsureLevelIsCorrect(IReadOnlyContext context, bool force, bool starting)
		{
			gameState = context.GameState;
			gameState.gameType = gameType;
			if (!starting && gameState.currentLevelBehaviour is MenuLevel)
			{
				return;
			}
			var story = gameState.storyProgress.lastLevel;
			var level = IsArena ? ArenaLevel : story != null && !story.IsDefinedAsAnArena ? story : gameState.definitions.VeryBoringLevel;
			if (!force && level == gameState.currentLevel)
			{
				return;
			}
			string spawn = IsArena ? Symbols.DefaultSpawn : gameState.storyProgress.lastLevelTargetSpawn;
			if (context is LocalContext localContext)
			{
				localContext.LocalSetAsCurrentLevel(level, spawn);
			}
			else if (context is UpdateContext updateContext)
			{
				gameState.SetAsCurrentLevel(level, spawn, updateContext);
			}
			gameState.gameType = gameType;
		}

		// Start does not leave the setup.
		public override void ExitToParentMenu(IReadOnlyContext context, IAudioPlayer audioPlayer)
		{
		}

		public override Position DrawItemAt(int itemIndex, ref Position itemPosition, Position offset, CustomDrawContext drawContext, bool blink)
		{
			var caret = base.DrawItemAt(itemIndex, ref itemPosition, offset, drawContext, blink);
			if (itemIndex == StartItem && warningModal.playerIndex > -1)
			{
				warningModal.Draw(drawContext);
			}
			return caret;
		}

		private class WarningModal : ModalMenu
		{
			private readonly GameMenu menu;

			public WarningModal(GameMenu menu) : base(220, 50)
			{
				this.menu = menu;
			}

			public override string TitleTags => Symbols.Arena;
			public override string MessageTags => "The arena needs two fighters";

			public override TransitionDirection OnConfirm(IReadOnlyContext context)
			{
				menu.Hide();
				return TransitionDirection.None;
			}

			public override TransitionDirection OnCancel(IReadOnlyContext context) => OnConfirm(context);
		}
	}
}
