// Stand-in for the game engine's character select menu: one slot per player (or one slot for a single player or a CPU); left/right choose a character, down moves to the name, select is ready, cancel backs out.
using Common;
using Microsoft.Xna.Framework;
using Pixel3D;
using RCRU.Engine.Actors;
using RCRU.Engine.Unlocks;

namespace RCRU.Engine.UI
{
	public class CharacterSelectMenu : IDrawableGameMenuHost
	{
		public enum SlotState : byte
		{
			Selecting,
			Ready,
			Cpu,
		}

		private int SlotWidth => slotCount == 1 ? 168 : 88; // one slot is as wide as the title

		private readonly RCRUGameState gameState;
		private readonly int slotCount;
		private readonly byte? slotPlayerIndex;
		private readonly GameMenu parentMenu;
		private readonly IGameMenuHost parentHost;
		private readonly UnlockCollection[] slotUnlocks;
		private readonly UnlockCollection unlocks;
		private readonly SlotState[] states = new SlotState[4];
		private readonly SelectedCharacter[] original = new SelectedCharacter[4];
		private readonly bool[] onNameRow = new bool[4];

		public GameType gameType;
		public readonly SelectedCharacter[] selectedCharacters = new SelectedCharacter[4];
		public SelectedCharacter[] mostRecentCharacter;
		public bool singleSlotDidCancel;

		// slotPlayerIndex: for a single slot, the player (or CPU) it chooses for; parentMenu: the menu this one was opened from.
		public CharacterSelectMenu(IReadOnlyContext context, RCRUGameState gameState, int slotCount, byte? slotPlayerIndex, GameType gameType, GameMenu parentMenu, bool networked, UnlockCollection[] slotUnlocks, UnlockCollection unlocks)
		{
			this.gameState = gameState;
			this.slotCount = slotCount;
			this.slotPlayerIndex = slotPlayerIndex;
			this.gameType = gameType;
			this.parentMenu = parentMenu;
			parentHost = parentMenu?.host;
			this.slotUnlocks = slotUnlocks;
			this.unlocks = unlocks ?? gameState?.unlocks;
			for (int i = 0; i < states.Length; i++)
			{
				states[i] = SlotState.Ready;
			}
		}

		public int SlotCount => slotCount;
		public int ItemsPerPage => slotCount;
		public bool IsCircular => false;
		public bool UseLeftRightNavigation => false;
		public bool UseLeftRightSelection => false;
		public bool UseDefaultPagingInput => false;
		public bool DeferLayout => false;
		public bool HasBackground => true;
		public TransitionDirection? Transition => null;
		public Position Position => new Position(-SlotWidth * slotCount / 2 - 4, 190, 0);
		public int Width => SlotWidth * slotCount + 8;
		public int Height => 80;

		public int GetCount(Definitions definitions) => slotCount;

		public bool ShouldDrawCaret(int itemIndex) => false;

		public int GetPlayerIndexForSlot(byte slot) => slotCount == 1 && slotPlayerIndex.HasValue ? slotPlayerIndex.Value : slot;

		public UnlockCollection GetUnlockCollectionForSlot(int slot) => slotUnlocks != null && slotUnlocks[slot] != null ? slotUnlocks[slot] : unlocks;

		public bool PlayerChangingName(byte slot) => slot < slotCount && IsChoosing(slot) && onNameRow[slot];

		private bool IsChoosing(int slot) => states[slot] != SlotState.Ready;

		private bool IsEmpty(int slot) => !IsChoosing(slot) && !selectedCharacters[slot].Valid;

		private int SlotFor(int playerIndex) => slotCount == 1 ? 0 : playerIndex;

		private bool IsCpuSlot(int player) => gameType == GameType.Arena && gameState != null && player < 4 && gameState.arenaState.slotStates[player] == ArenaState.SlotCpu;

		public bool AllPlayersReady()
		{
			bool anyone = false;
			for (int i = 0; i < slotCount; i++)
			{
				if (IsChoosing(i))
				{
					return false;
				}
				anyone |= selectedCharacters[i].Valid;
			}
			return anyone;
		}

		public void Reset()
		{
			System.Array.Clear(onNameRow, 0, onNameRow.Length);
		}

		public void ChangeGameType(IReadOnlyContext context, GameType gameType)
		{
			this.gameType = gameType;
		}

		public void SetCharacterLocal(int slot, SelectedCharacter selectedCharacter, SlotState state)
		{
			selectedCharacters[slot] = original[slot] = selectedCharacter;
			states[slot] = state;
		}

		public void SetCpuCharacter(IReadOnlyContext context, SlotState state, SelectedCharacter selectedCharacter, int initiatedByPlayerIndex)
		{
			SetCharacterLocal(0, selectedCharacter, state);
		}

		public void SetCpuCharacter(IReadOnlyContext context, SlotState state, Character cpuPlayer, int initiatedByPlayerIndex)
		{
			if (cpuPlayer != null)
			{
				SetCharacterLocal(0, new SelectedCharacter(cpuPlayer.Type, cpuPlayer.skinIndex), state);
			}
			else
			{
				states[0] = state;
				CycleCharacter(context, 0, 1);
			}
		}

		// The next (or previous) character the slot's unlocks allow in this game type; an empty slot first takes the one played
		// there most recently (a loaded save's).
		public void CycleCharacter(IReadOnlyContext context, int slot, int direction)
		{
			var state = context.GameState ?? gameState;
			var slotUnlock = GetUnlockCollectionForSlot(slot);
			ulong mask = UnlockCollection.GetMaskFor(gameType == GameType.Arena, state.storyProgress.Act == 0, state.storyProgress.wonAndResetStory, slotUnlock.HasExclusiveKunioAndRiki);
			var current = selectedCharacters[slot];
			var recent = mostRecentCharacter != null && slot < mostRecentCharacter.Length ? mostRecentCharacter[slot] : default(SelectedCharacter);
			selectedCharacters[slot] = !current.Valid && recent.Valid && slotUnlock.IsAvailable(recent.characterType, mask)
				? recent
				: new SelectedCharacter(slotUnlock.GetNextAvailable(current.characterType, mask, direction), current.skinIndex);
		}

		public void Update(IReadOnlyContext context, Definitions definitions)
		{
		}

		public void CustomInput(IReadOnlyContext context, IAudioPlayer audioPlayer, ILocalizationProvider loc, PlayerInput input, int playerIndex)
		{
			int slot = SlotFor(playerIndex);
			if (slot < 0 || slot >= slotCount || !IsChoosing(slot))
			{
				return;
			}
			int direction = input.WentDownDirection(PlayerButton.Left) ? -1 : input.WentDownDirection(PlayerButton.Right) ? 1 : 0;
			if (direction != 0 && !onNameRow[slot])
			{
				CycleCharacter(context, slot, direction);
				audioPlayer?.PlayCueGlobal(CueName.NavPositiveSound);
			}
			if (input.WentDownDirection(PlayerButton.Up) || input.WentDownDirection(PlayerButton.Down))
			{
				onNameRow[slot] = !onNameRow[slot] && selectedCharacters[slot].characterType.IsHero();
				audioPlayer?.PlayCueGlobal(CueName.NavPositiveSound);
			}
		}

		// Joins an empty slot, readies a choosing one (the name row is left to the screen's name entry).
		public bool SelectItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
		{
			int slot = SlotFor(playerIndex);
			if (slot < 0 || slot >= slotCount)
			{
				return false;
			}
			if (IsEmpty(slot))
			{
				states[slot] = SlotState.Selecting;
				CycleCharacter(context, slot, 1);
			}
			else if (IsChoosing(slot) && !onNameRow[slot])
			{
				states[slot] = SlotState.Ready;
				Finish(context, false);
			}
			else
			{
				return false;
			}
			audioPlayer?.PlayCueGlobal(CueName.NavSelectSound);
			return false;
		}

		// Un-readies, leaves the slot, or (nobody left, or a single slot) backs out of the menu; true hides the menu.
		public bool CancelItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
		{
			int slot = SlotFor(playerIndex);
			if (slot < 0 || slot >= slotCount)
			{
				return false;
			}
			audioPlayer?.PlayCueGlobal(CueName.NavNegativeSound);
			if (slotCount == 1)
			{
				singleSlotDidCancel = true;
				SetCharacterLocal(0, original[0], SlotState.Ready);
				Finish(context, true);
				return false;
			}
			if (!IsChoosing(slot) && selectedCharacters[slot].Valid)
			{
				states[slot] = SlotState.Selecting;
				return false;
			}
			SetCharacterLocal(slot, default(SelectedCharacter), SlotState.Ready);
			for (int i = 0; i < slotCount; i++)
			{
				if (selectedCharacters[i].Valid)
				{
					return false;
				}
			}
			return true;
		}

		// In a pause menu the choice is made here: the player changes character and the pause menu comes back.
		private void Finish(IReadOnlyContext context, bool cancelled)
		{
			if (slotCount != 1 || parentMenu == null || parentMenu.host != this)
			{
				return;
			}
			int player = GetPlayerIndexForSlot(0);
			var updateContext = context as UpdateContext;
			if (!cancelled && updateContext != null && context.GameState.GetPlayerIncludeInactive(player) != null)
			{
				context.GameState.ChangePlayer(updateContext, player, selectedCharacters[0].GetAnimationSet(context.Definitions));
			}
			parentMenu.host = parentHost;
			parentMenu.Reset();
		}

		public bool OnPreviousItem(IReadOnlyContext context, int previousIndex, IAudioPlayer audioPlayer) => false;

		public bool OnNextItem(IReadOnlyContext context, int previousIndex, IAudioPlayer audioPlayer) => false;

		public bool TryGetTitle(CustomDrawContext drawContext, out string title, out Color color)
		{
			title = drawContext.definitions.GetSingleStringUppercase("Choose your character", drawContext.localSettings.language);
			color = NESColors.ColumbiaBlue;
			return true;
		}

		public Position DrawItemAt(int itemIndex, ref Position itemPosition, Position offset, CustomDrawContext drawContext, bool blink)
		{
			var font = drawContext.defaultFont;
			var definitions = drawContext.definitions;
			var language = drawContext.localSettings.language;
			int x = Position.X + offset.X + 4 + itemIndex * SlotWidth, y = Position.Y - 16;
			int player = GetPlayerIndexForSlot((byte)itemIndex);
			var lines = new string[4];
			lines[0] = (IsCpuSlot(player) ? "CPU " : "P") + (player + 1);
			var character = selectedCharacters[itemIndex];
			if (IsEmpty(itemIndex))
			{
				lines[1] = definitions.GetSingleString("Press jump", language);
			}
			else
			{
				lines[1] = (IsChoosing(itemIndex) && !onNameRow[itemIndex] ? "< " : "") + definitions.GetSingleString(Definitions.GetSymbol(character.characterType), language) + (IsChoosing(itemIndex) && !onNameRow[itemIndex] ? " >" : "");
				lines[2] = (onNameRow[itemIndex] ? "> " : "") + (gameState != null ? gameState.GetCustomName(character.characterType) : "");
				lines[3] = definitions.GetSingleString(IsChoosing(itemIndex) ? "Choosing" : "Ready", language);
			}
			for (int i = 0; i < lines.Length; i++)
			{
				var bounds = new Rectangle(x, -(y - i * 13), SlotWidth, font.LineSpacing);
				drawContext.DrawAlignedString(font, lines[i], bounds, CustomDrawContext.Alignment.Center, i == 3 && !IsChoosing(itemIndex) ? NESColors.Jasmine : NESColors.White);
			}
			return new Position(x, y - 15, 0);
		}

		public Rectangle? GetItemHitZone(Position start, int itemIndex) => null;
	}
}
