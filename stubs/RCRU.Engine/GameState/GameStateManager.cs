// Stand-in for the RCRU engine: owns the game state and steps it each frame with the players' input; local screens change it through its Local* members.
using System;
using System.IO;
using fwd.rollback;
using Pixel3D;
using RCRU.Engine.Levels;
using RCRU.Engine.LocalData;
using RCRU.Engine.Unlocks;

namespace RCRU.Engine
{
	public class SoundRollbackManager
	{
	}

	public class SmoothingManager
	{
	}

	public class GameStateManager
	{
		public readonly Definitions definitions;
		public readonly LocalSettings localSettings;
		public readonly Serialization.Context.DefinitionObjectTable definitionTable;
		public readonly UpdateContext updateContext;
		public readonly SoundRollbackManager soundRollbackManager = new SoundRollbackManager();
		public readonly SmoothingManager smoothingManager = new SmoothingManager();
		public bool smoothingEnabled = true;
		public event Action OnGameStateChange;
		public MultiInputState lastInput;

		public GameStateManager(SaveGame save, Definitions definitions, Serialization.Context.DefinitionObjectTable definitionTable, Camera camera, LocalSettings localSettings, AchievementTracker achievementTracker)
		{
			this.definitions = definitions;
			this.definitionTable = definitionTable;
			this.localSettings = localSettings;
			updateContext = new UpdateContext(camera, localSettings, soundRollbackManager, achievementTracker)
			{
				audioPlayer = new LocalAudioPlayer(definitions),
				loc = new LocalLocalizationProvider(definitions, localSettings),
			};
			GameState = new RCRUGameState(save, definitions);
			if (localSettings != null)
			{
				GameState.language = localSettings.language;
				GameState.typeSpeed = (byte)localSettings.typeSpeed;
				GameState.friendlyFire = localSettings.friendlyFire;
			}
			GameState.FillUpdateContextNoInput(updateContext);
		}

		public RCRUGameState GameState { get; private set; }

		// the definitions' objects become the table that game states refer to by index (so both peers of a network game agree)
		public static void SerializeDefinitionFields<TContext>(TContext context, BinaryWriter writer, Definitions definitions) where TContext : Serialization.SerializeContext
		{
			Serialization.Field.Serialize(context, writer, ref definitions);
		}

		public void Update(MultiInputState input, bool firstTimeSimulated)
		{
			var state = GameState;
			updateContext.GameState = state;
			updateContext.isPrediction = !firstTimeSimulated;
			updateContext.isMenuContext = false;
			updateContext.SetInput(input, lastInput);
			lastInput = input;
			state.Update(updateContext);
		}

		public void UpdateSmoothing()
		{
		}

		public void ReplaceGameState(RCRUGameState gameState)
		{
			GameState = gameState;
			GameState.FillUpdateContextNoInput(updateContext);
			OnGameStateChange?.Invoke();
		}

		public void LoadSaveGame(SaveGame save)
		{
			GameState.storyProgress = save.storyProgress;
			GameState.unlocks = save.unlocks;
			GameState.gameType = GameType.Story;
		}

		public void LocalAddPlayer(int playerIndex, UnlockCollection unlockCollection, CharacterType type, int skinIndex)
		{
			GameState.AddPlayer(playerIndex, unlockCollection, type, skinIndex);
		}

		public void LocalRemovePlayer(int playerIndex)
		{
			GameState.RemovePlayer(playerIndex);
		}

		public void LocalRemoveAllPlayers()
		{
			for (int i = 0; i < 4; i++)
			{
				GameState.RemovePlayer(i);
			}
		}

		public void LocalSetAsCurrentLevel(Levels.Level level, string spawn)
		{
			GameState.FillUpdateContextNoInput(updateContext);
			GameState.SetAsCurrentLevel(level, spawn, updateContext);
		}
	}
}
