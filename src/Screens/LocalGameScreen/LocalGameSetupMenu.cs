/*
 * Runs local game setup through a four-slot character selection held in playerSelectMenu, seeded
 * with the save's last choices. Choosing characters, a CPU character or an arena each pushes a new
 * selection screen and exits the setup screen. Game-state players are kept in step with the slots
 * by removing and re-adding a player whenever its character changes. Characters that are
 * unavailable under the unlock mask are swapped for random available ones.
 */
using RCRU.Configuration;
using RCRU.Engine;
using RCRU.Engine.LevelBehaviours;
using RCRU.Engine.LocalData;
using RCRU.Engine.Ports;
using RCRU.Engine.UI;
using RCRU.Engine.Unlocks;

using Common;
using Microsoft.Xna.Framework;
using Engine = RCRU.Engine;

using Pixel3D.Animations;
using RCRU.Engine.Actors;

namespace RCRU.Screens
{
	class LocalGameSetupMenu : GameSetupMenu
	{
		private readonly GameSetupScreen gameSetupScreen;
		private readonly UnlockCollection localUnlocks;
		private readonly CharacterSelectMenu playerSelectMenu;
		private readonly Engine.XorShift random = new Engine.XorShift();
		
		public LocalGameSetupMenu(IReadOnlyContext context, GameSetupScreen gameSetupScreen, GameMenu parentMenu, GameSetupLevel parentLevel, UnlockCollection localUnlocks, SaveGame saveGame)
			: base(context, parentMenu)
		{
			this.gameSetupScreen = gameSetupScreen;
			this.localUnlocks = localUnlocks;
			this.playerSelectMenu = new CharacterSelectMenu(context, context.GameState, 4, null, gameType, parentMenu, false, null, localUnlocks);
			this.playerSelectMenu.mostRecentCharacter = saveGame.selectedCharacters;
		}

		public override RCRU.Engine.DialogueManager GetDialogueManager(Engine.IReadOnlyContext context) => gameSetupScreen.dialogueManager;

		/// <summary>
		/// An initiating player with no character gets a random available one in the Selecting
		/// state. The mask is built from the arena flag, whether the act is 0, the won-and-reset
		/// flag and the exclusive-pair flag. Every other slot keeps its character: other players
		/// become Ready, and an initiator who already had a character stays Selecting.
		/// </summary>
		public override void SelectCharacters(Engine.IReadOnlyContext context, int initiatedByPlayerIndex)
		{
			playerSelectMenu.ChangeGameType(context, gameType);
			for (byte i = 0; i < 4; i++)
			{
				if (initiatedByPlayerIndex == i && !HasPlayer(i))
				{
					ulong acceptedCharactersMask = UnlockCollection.GetMaskFor(
						context.GameState.gameType == GameType.Arena,
						context.GameState.storyProgress.Act == 0, 
						context.GameState.storyProgress.wonAndResetStory,
						localUnlocks.HasExclusiveKunioAndRiki
					);
					playerSelectMenu.SetCharacterLocal(i, new SelectedCharacter(localUnlocks.GetRandomAvailable(random, acceptedCharactersMask)), CharacterSelectMenu.SlotState.Selecting);
					LazySetPlayerInGameState(i);
				}
				else
				{
					var state = (i != initiatedByPlayerIndex) ? CharacterSelectMenu.SlotState.Ready : CharacterSelectMenu.SlotState.Selecting;
					playerSelectMenu.SetCharacterLocal(i, playerSelectMenu.selectedCharacters[i], state);
				}
			}
			// The level is checked after the slots change and before the new screen is pushed.
			EnsureLevelIsCorrect(context, true);
			var characterSelectScreen = new CharacterSelectScreen(gameSetupScreen.uiContext, gameSetupScreen.game, playerSelectMenu, gameSetupScreen);
			gameSetupScreen.ScreenManager.AddScreen(characterSelectScreen, null);
			gameSetupScreen.ExitScreen();
		}

		public override void SelectCpuCharacter(Engine.IReadOnlyContext context, int initiatedByPlayerIndex, int actualPlayerIndex, Character cpuPlayer)
		{
			// Uses a one-slot selection menu bound to actualPlayerIndex rather than the four-slot
			// menu.
			var playerSelect = new Engine.UI.CharacterSelectMenu(context, context.GameState, 1, (byte)actualPlayerIndex, gameType, parentMenu, false, null, localUnlocks);
			playerSelect.SetCpuCharacter(context, Engine.UI.CharacterSelectMenu.SlotState.Selecting, cpuPlayer, initiatedByPlayerIndex);
			EnsureLevelIsCorrect(context, true);
			var characterSelectScreen = new Screens.CharacterSelectScreen(gameSetupScreen.uiContext, gameSetupScreen.game, playerSelect, gameSetupScreen);
			gameSetupScreen.ScreenManager.AddScreen(characterSelectScreen, null);
			gameSetupScreen.ExitScreen();
		}

		public override void SetCpuPlayer(Engine.IReadOnlyContext context, byte i, CharacterType characterType, AnimationSet animationSet)
		{
			// The characterType argument is not read. The CPU character comes from
			// PickUnlockedCpuPlayer for the given animation set, and CPU and team selection are
			// closed afterwards.
			cpuPlayers[i] = Engine.Levels.LevelBehaviour.PickUnlockedCpuPlayer(context, animationSet, language);
			canSelectCpuPlayer = false;
			selectingTeam = false;
		}

		public override void SelectArena(Engine.IReadOnlyContext context, int initiatedByPlayerIndex)
		{
			var arenaSelectScreen = new ArenaSelectScreen(gameSetupScreen.uiContext, gameSetupScreen.game, ArenaState, context.GameState.lastArenaLevel, gameSetupScreen);
			gameSetupScreen.ScreenManager.AddScreen(arenaSelectScreen, null);
			gameSetupScreen.ExitScreen();
		}

        public override void FilterNonStoryCharacters(IReadOnlyContext context)
        {
			// The arena flag is passed as false, so slots are checked against the non-arena mask.
			// Each selection that is unavailable under the mask is replaced by a random available
			// character and re-added to the game state. Empty slots are left alone.
			ulong acceptedCharactersMask = UnlockCollection.GetMaskFor(
				false, context.GameState.storyProgress.Act == 0,
				context.GameState.storyProgress.wonAndResetStory,
				localUnlocks.HasExclusiveKunioAndRiki
			);
			for (byte i = 0; i < 4; i++)
            {
				if (playerSelectMenu.selectedCharacters[i].Valid)
					if (!localUnlocks.IsAvailable(playerSelectMenu.selectedCharacters[i].characterType, acceptedCharactersMask))
					{
						playerSelectMenu.selectedCharacters[i] = new RCRU.Engine.Unlocks.SelectedCharacter(localUnlocks.GetRandomAvailable(random, acceptedCharactersMask));
						LazySetPlayerInGameState(i);
					}
			}
		}

		void LazySetPlayerInGameState(int i)
		{
			// Removing first stops the slot from keeping an old player when the player is re-added
			// with the current character type and skin.
			gameSetupScreen.game.gameStateManager.LocalRemovePlayer(i);
			gameSetupScreen.game.gameStateManager.LocalAddPlayer(i, localUnlocks, playerSelectMenu.selectedCharacters[i].characterType, playerSelectMenu.selectedCharacters[i].skinIndex);
		}

		public bool HasPlayer(int i) => playerSelectMenu.selectedCharacters[i].Valid;

		public void RemovePlayer(int i)
		{
			playerSelectMenu.selectedCharacters[i] = new SelectedCharacter();
			gameSetupScreen.game.gameStateManager.LocalRemovePlayer(i);
		}
		
		/// <summary>
		/// An empty slot gets a character by cycling one step forward. Returns true only when a
		/// player was added.
		/// </summary>
		public bool LazyAddPlayer(Engine.IReadOnlyContext context, int i)
		{
			if(!HasPlayer(i))
			{
				playerSelectMenu.CycleCharacter(context, i, 1);
				LazySetPlayerInGameState(i);
				EnsureLevelIsCorrect(context, true);
				return true;
			}
			return false;
		}
	}
}
