// Stand-in for the RCRU engine: what one step of the game sees - the state, this frame's input for each player, and the local services (sound and strings for the menus the game state runs).
using Common;
using fwd.rollback;
using Pixel3D;
using RCRU.Engine.LocalData;

namespace RCRU.Engine
{
	public class WorldPhysics
	{
	}

	public class UpdateContext : IReadOnlyContext
	{
		public readonly Camera camera;
		public readonly LocalSettings localSettings;
		public readonly SoundRollbackManager soundRollbackManager;
		public AchievementTracker achievementTracker;
		public IAudioPlayer audioPlayer;
		public ILocalizationProvider loc;
		public readonly WorldPhysics physics = new WorldPhysics();
		public int localPlayerBits = int.MaxValue;
		public bool isPrediction, isMenuContext;
		public MultiInputState currentInput, lastInput;
		private readonly PlayerInput[] playerInputs = new PlayerInput[4];

		public UpdateContext(Camera camera, LocalSettings localSettings, SoundRollbackManager soundRollbackManager, AchievementTracker achievementTracker)
		{
			this.camera = camera;
			this.localSettings = localSettings;
			this.soundRollbackManager = soundRollbackManager;
			this.achievementTracker = achievementTracker;
		}

		public RCRUGameState GameState { get; set; }

		public Definitions Definitions
		{
			get { return GameState != null ? GameState.definitions : null; }
		}

		public Language Language
		{
			get { return GameState != null ? GameState.language : (localSettings != null ? localSettings.language : Language.EnUs); }
		}

		public XorShift random
		{
			get { return GameState.random; }
		}

		public PlayerInput[] AllPlayerInputs
		{
			get { return playerInputs; }
		}

		public virtual bool TryGetLocalSettings(out LocalSettings localSettings)
		{
			localSettings = this.localSettings;
			return localSettings != null;
		}

		public void SetInput(MultiInputState currentInput, MultiInputState lastInput)
		{
			this.currentInput = currentInput;
			this.lastInput = lastInput;
			for (int i = 0; i < playerInputs.Length; i++)
			{
				playerInputs[i] = new PlayerInput(lastInput[i], currentInput[i]);
			}
		}
	}
}
