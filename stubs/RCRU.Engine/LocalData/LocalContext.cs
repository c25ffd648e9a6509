// Stand-in for the RCRU engine: the context local screens use - the shared game state seen with the local menu input, plus local-only actions.
using fwd.rollback;
using RCRU.Engine.Actors;
using RCRU.Engine.Levels;

namespace RCRU.Engine.LocalData
{
	public class LocalContext : UpdateContext
	{
		public readonly GameStateManager gameStateManager;
		public readonly InstanceNetworkDetector networkDetector;
		public bool saving;
		public bool repeatInput, playableCharacterUnplayable;

		public LocalContext(LocalSettings localSettings, GameStateManager gameStateManager, AchievementTracker achievementTracker, InstanceNetworkDetector networkDetector)
			: base(gameStateManager != null ? gameStateManager.updateContext.camera : null, localSettings, gameStateManager != null ? gameStateManager.soundRollbackManager : null, achievementTracker)
		{
			this.gameStateManager = gameStateManager;
			this.networkDetector = networkDetector;
			if (gameStateManager != null)
			{
				GameState = gameStateManager.GameState;
			}
		}

		public LocalSettings LocalSettings
		{
			get { return localSettings; }
		}

		public bool IsNetworkGame
		{
			get { return networkDetector != null && networkDetector.IsNetworkGame; }
		}

		public IDialogueProvider Dialogue
		{
			get { return GameState.dialogue; }
		}

		public void FillLocalUpdateContext(RCRUGameState gameState, MultiInputState currentInput, MultiInputState lastInput, bool repeatInput = false, bool playableCharacterUnplayable = false)
		{
			GameState = gameState;
			this.repeatInput = repeatInput;
			this.playableCharacterUnplayable = playableCharacterUnplayable;
			SetInput(currentInput, lastInput);
		}

		public EnumerablePlayers GetAllPlayers(bool onlyActivePlayers)
		{
			return GameState.GetAllPlayers(onlyActivePlayers);
		}

		public Character GetPlayerIncludeInactive(int playerIndex)
		{
			return GameState.GetPlayerIncludeInactive(playerIndex);
		}

		public bool IsPlayerPaused(int playerIndex)
		{
			var player = GameState.GetPlayerIncludeInactive(playerIndex);
			var pauseMenu = player == null ? null : GameState.GetPauseMenuControlledBy(player.controller as Controllers.PlayerController);
			return pauseMenu != null && pauseMenu.gameMenu != null;
		}

		public void LocalSetAsCurrentLevel(Levels.Level level, string spawn = null)
		{
			if (gameStateManager == null)
			{
				return;
			}
			gameStateManager.LocalSetAsCurrentLevel(level, spawn);
			GameState = gameStateManager.GameState;
		}
	}
}
