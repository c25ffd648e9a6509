/*
 * Sets up the game host: the constructor reads command-line switches, checks add-on ownership
 * through Steam and Galaxy, loads or creates local settings and input bindings, and configures the
 * graphics device from them. Command-line values are only stored in fields, and the constructor
 * reads them afterwards, so ProcessCommandLine has to run before any settings are applied. Content
 * loading happens in two stages. LoadContent loads fonts and a splash animation at once and starts
 * a graph of background tasks for definitions, textures, assets and audio. Until
 * backgroundLoadTask completes, Update only ticks the splash animation and Draw only draws it;
 * after that, DidFinishLoading flips and the game's own update and draw paths take over.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using Common;
using fwd.p2p;
using fwd.rollback;
using Galaxy.Api;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using NetworkXNA;
using Pixel3D;
using Pixel3D.Animations;
using Pixel3D.Animations.Serialization;
using Pixel3D.Sorting;
using RCRU.Engine;
using RCRU.Engine.Actors;
using RCRU.Engine.AssetManagement;
using RCRU.Engine.Levels;
using RCRU.Engine.LocalData;
using RCRU.Engine.Story;
using RCRU.Engine.Audio;
using RCRU.Screens;
using Serialization;
using Steamworks;
using SharedDefinitions = Common.Definitions;

namespace RCRU
{
    public partial class RCRUGame : Game, IAcceptsDesyncDumps
    {
        private const string desyncSimpleFilename = "Desync Simple ";
        private const string desyncComparativeFilename = "Desync Comparative ";
        private const int galaxy_maxMessageEncodedLength = 90;
        private const int galaxy_maxJoinEndpoints = 8;
        private const int steam_maxMessageLength = 64;
        private const int steam_maxJoinEndpoints = 8;

        internal readonly GraphicsDeviceManager graphics;
        private bool skipMenus;
        private bool showHud = true;
        private bool startMuted;
        private bool usingMac;
        private bool easyAchievements;
        private string commandLineHost;
        private string startupJoinGame;
        private bool forceReachProfile;
        private bool peaceful;
        private bool alwaysWeather;
        private bool storyOnRails;
        private Difficulty fixedDifficulty = Difficulty.Count; 
        private int startingPlayers = 1;
        private bool overrideLocalAudioSettings;
        private string desyncComparisonFile;
        private string[] startingCharacters;
        private WeaponType? startingWeaponType;
        private string startingLevel;
        private string startingLevelSpawn;
        private bool differentPlayerIndices;
        private Language? startingLanguage;
        private int startingWidth;
        private int startingHeight;
        private string startingSaveFileName;
        private bool disableFlashing;
        private bool beta;
        private bool exclusiveWeapons;
        public bool exclusiveKunioRiki;
        private bool exclusiveOst;
        public static bool hackyStaticBetaBit;
        private bool? startFullScreen;
        /// <summary>
        /// A value of -1 means no port was given; ProcessCommandLine only ever stores values in the
        /// range 0 to 65535 here.
        /// </summary>
        private int userPort = -1;
        private DateTime startTimeUTC;
        private SpriteBatch sb;
        private SpriteFont standardFont;
        private SpriteFont thinFontJP;
        private AnimationPlayer splashScreen;
        public Texture2D whitePixel;
        public FadeEffect fadeEffect;
        private bool didLoadContent;
        private ImageBundleManager imageBundleManager;
        private ControllerUsage controllerUsage = new ControllerUsage();
        private int rumbleWasDisabledBits = 0xF; // All rumble are set by default
        private AssetManager assetManager;
        public Engine.Definitions definitions;
        private Task backgroundLoadTask;
        public FixupXNAClock fixupXnaClock;

        private List<DisplayPostProcessConfiguration> postProcessEffectsList = DisplayPostProcessConfiguration.builtIn;
        private readonly Dictionary<string, Palette> loadedPalettes = new Dictionary<string, Palette>();

        private int zoom = 3;

        private readonly Camera rootCamera = new Camera();
        private readonly Camera gameAndHudRenderTargetCamera = new Camera();
        private readonly Camera screenCamera = new Camera();
        private readonly Camera hudCamera = new Camera();
        private readonly Camera gameCamera = new Camera();
        private readonly Camera menuRootCamera = new Camera();
        private readonly Camera gameRootCamera = new Camera();
        private SimpleConsole console = new SimpleConsole();
        internal readonly CameraDirector cameraDirector = new CameraDirector();
        public AchievementTracker achievementTracker;
        private ScreenManager screenManager;
        private HUD hud;

        private float activeFade = 1;
        private readonly FadeDirector fadeDirector = new FadeDirector();

        // Gah, this is so hacky
        private bool useLevelScissor = true;

        private readonly SortedDrawList sortedDrawList = new SortedDrawList();
        private readonly ShadowCasterList shadowCasterList = new ShadowCasterList();

        private readonly XorShift weatherRandom = new XorShift();
        private SnowFlakes snowFlakes = new SnowFlakes();

        private StateDebugView stateDebugView = new StateDebugView();

        public string gitHash = "<???>";

        /// <summary>
        /// These start at DateTime.MinValue, the earliest representable time, so any current time
        /// is far more than timeBetweenDesyncWrites past them.
        /// </summary>
        private DateTime lastSimpleDesyncWritten = DateTime.MinValue;
        private DateTime lastComparativeDesyncWritten = DateTime.MinValue;
        /// <summary>
        /// The constructor arguments are hours, minutes and seconds, so this is an interval of one
        /// minute.
        /// </summary>
        private readonly TimeSpan timeBetweenDesyncWrites = new TimeSpan(0, 1, 0);

        private readonly XorShift random = new XorShift();
        private StoryProgress storyProgress;
        internal LocalSettings localSettings;
        internal ILocalizationProvider loc;
        private DisplayText dt;

        private SpriteFont debugFontSmall;
        private Sprite crosshair;
        private bool makeAchievementSound;

        private bool fake30FPS;
        private bool fake30FPSCycle;

        private bool forceGameDraw;

        private LocalContext localUpdateContext;
        private UIContext uiContext;

        private int rumbleCountdown = 0;
        private int lastRumbleUpdateFrame;

        private DisplayPostProcessConfiguration postProcess;
        private Palette postProcessCurrentPalette;

        private Effect analogueEffect;
        private Effect crtEffect;
        private Effect lcdEffect;

        private Texture2D analogueArtifacts;
        private Texture2D crtMask;
        private Texture2D lcdMask;

        private bool analogueOddFrame;
        private RenderTarget2D analogueEven;
        private RenderTarget2D analogueOdd;
        private RenderTarget2D upScaleRenderTarget;
        private RenderTarget2D gameRenderTargetOne;
        private RenderTarget2D gameRenderTargetTwo;
        private RenderTarget2D screenRenderTargetOne;
        private RenderTarget2D screenRenderTargetTwo;
        
        private Rectangle screenCameraContentRectangle;

        private bool debugSplitCameras;

        private int testResolutionIndex;

        #region Custom WndProc
        private Win32.WndProcDelegate customWndProcKeepAlive;
        private nint originalWndProc;

        private nint hIMC; // Input context 
        #endregion

        public bool isActive;
        private bool showRollbackDebugInfo;

        private bool editorLockCamera;

        private int badNetworkSimPreset;

        internal P2PNetwork network;
        private RollbackDriver rollbackDriver;
        private Serialization.Context.DefinitionObjectTable definitionTable;
        private Value128 definitionHash;
        private byte[] definitionHashSignatureBytes;

        private int devCameraFocusTarget;
        private bool devCameraSingleFocus;
        private bool mute;
        public bool developerPause = false;

        private Level lastLevel;
        private RainDrops rainDrops;
        private AnimationPlayer rainfallPlayer;
        private CustomDrawContext drawContext;

        private AmbientSoundManager ambientSoundManager;

        internal GameStateManager gameStateManager;

        private bool showControls;

        private bool didJustExitGame;

        #region Steam
        private GalaxyID galaxy_lobbyId;
        private bool galaxy_initializedCallbacks;
        private bool galaxy_queueLeaveLobby;
        private bool galaxy_createLobbyExpected;
        private bool galaxy_needToUpdateLobbyData;
        private bool galaxy_joinPending;
        private int galaxy_joinFrames;
        private int galaxy_joinToken;
        private HashSet<System.Net.IPEndPoint> galaxy_joinEndpoints;
        private string galaxy_joinPlayerName;
        private byte[] galaxy_joinPlayerData;
        private GalaxyID galaxy_joinLobbyExpected;
        private byte[] galaxy_gameDataPrevious;
        private byte[] galaxy_gameDataWorking;

        private CSteamID steam_lobbyId;
        protected Callback<LobbyKicked_t> steam_lobbyKickedCallback;
        private bool steam_queueLeaveLobby;
        private CallResult<LobbyCreated_t> steam_onLobbyCreatedCallResult;
        private Callback<LobbyChatUpdate_t> steam_onLobbyChatUpdateCallback;
        private bool steam_joinPending;
        private int steam_joinFrames;
        private int steam_joinToken;
        private HashSet<System.Net.IPEndPoint> steam_joinEndpoints;
        private string steam_joinPlayerName;
        private byte[] steam_joinPlayerData;
        private CallResult<LobbyEnter_t> steam_onLobbyJoinCallResult;
        private Callback<LobbyChatMsg_t> steam_onLobbyChatMsgCallback;
        private string steam_startupJoinLobby;
        private byte[] steam_gameDataPrevious;
        private byte[] steam_gameDataWorking;
        #endregion

        /// <summary>
        /// Delegates with an empty argument array, so no switch is applied and every startup value
        /// comes from the settings file or the defaults.
        /// </summary>
        public RCRUGame() : this(new string[0]) { }

        public RCRUGame(string[] args)
        {
            // This is captured before anything else, so Uptime measures from the start of
            // construction.
            startTimeUTC = DateTime.UtcNow;

            // 166667 ticks of 100 ns each is 16.6667 ms, and 1000 / 16.6667 is about 60 updates
            // per second.
            TargetElapsedTime = TimeSpan.FromTicks(166667); // Default ~60fps

            gitHash = GetGitHash();

            Engine.Log.Current.Info("Git Hash = " + gitHash);

            // Must come before the settings logic below, which reads startFullScreen,
            // startingWidth, startingHeight and overrideLocalAudioSettings that this call fills
            // in.
            ProcessCommandLine(args);

            // Runs after the command line has been parsed, and sets the add-on flags and the
            // static beta bit.
            SetContentBits();

            InstallCustomWndProc();

            graphics = new GraphicsDeviceManager(this);

            graphics.PreferMultiSampling = false;

            // If the file is unreadable or malformed, the exception is recorded through
            // WriteBadFile and the settings become null. Defaults are then created below and
            // saved.
            try
            {
                localSettings = LocalSettings.ReadFromFile(graphics);
            }
            catch (Exception e)
            {
                LocalSettings.WriteBadFile(e);
                localSettings = null;
            }

            // Stored volumes are applied only when no audio switch such as --mute or --sfxonly has
            // already set the volumes for this run.
            if (localSettings != null && !this.overrideLocalAudioSettings)
            {
                MusicManager.Volume = localSettings.musicVolume;
                SafeSoundEffect.SoundEffectVolume = localSettings.sfxVolume;
            }

            // A freshly created settings object is written out at the end, so the next start finds
            // a file.
            bool saveNewSettings = null == localSettings;

            if (null == localSettings)
            {
                localSettings = new LocalSettings(graphics);
            }

            localSettings.inputBindings = InputBindings.ReadFromFileAndSync();

            // The same pattern applies to bindings: if none could be read, new defaults are
            // created and written back.
            bool saveNewBindings = null == localSettings.inputBindings;

            if (localSettings.inputBindings == null)
                localSettings.inputBindings = new InputBindings();

            // An explicit --window or --fullscreen replaces the stored mode and forces a save.
            if (startFullScreen.HasValue)
            {
                localSettings.isFullScreen = startFullScreen.Value;
                saveNewSettings = true;

                if (localSettings.isFullScreen)
                {
                    // For example, --fullscreen with no --res on a 1920x1080 desktop stores
                    // 1920x1080 from the current display mode.
                    if (startingWidth <= 0 || startingHeight <= 0)
                    {
                        var d = Microsoft.Xna.Framework.Graphics.GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
                        localSettings.screenWidth = (ushort)d.Width;
                        localSettings.screenHeight = (ushort)d.Height;
                    }
                }
            }

            // This runs after the full-screen block, so an explicit size wins. For example,
            // "--fullscreen --res 1280x720" ends at 1280x720. A pair containing a zero or negative
            // value, such as 0x720, is ignored here. The ushort cast keeps only the low 16 bits.
            if (startingWidth > 0 && startingHeight > 0)
            {
                localSettings.screenWidth = (ushort)startingWidth;
                localSettings.screenHeight = (ushort)startingHeight;
                saveNewSettings = true;
            }

            // A zero dimension means no usable size came from the file or the command line.
            if (localSettings.screenWidth == 0 || localSettings.screenHeight == 0)
            {
                localSettings.SetFirstRunDefaultGraphicsSettings();
            }

            graphics.IsFullScreen = localSettings.isFullScreen;

            if (saveNewSettings)
            {
                localSettings.WriteToFile();
            }

            if(saveNewBindings)
            {
                localSettings.inputBindings.WriteToFileAndSync();
            }

            graphics.PreferredBackBufferWidth = localSettings.screenWidth;
            graphics.PreferredBackBufferHeight = localSettings.screenHeight;

            graphics.IsFullScreen = localSettings.isFullScreen;

            // Reach is the baseline profile. HiDef is selected only when the default adapter
            // supports it and --reach was not given.
            graphics.GraphicsProfile = Microsoft.Xna.Framework.Graphics.GraphicsProfile.Reach;

            if (!forceReachProfile && Microsoft.Xna.Framework.Graphics.GraphicsAdapter.DefaultAdapter.IsProfileSupported(
                Microsoft.Xna.Framework.Graphics.GraphicsProfile.HiDef))
            {
                graphics.GraphicsProfile = Microsoft.Xna.Framework.Graphics.GraphicsProfile.HiDef;
            }

            Content.RootDirectory = "Content";
            Window.AllowUserResizing = true;

            // The system cursor is hidden whenever the screen manager has mouse input enabled.
            if (ScreenManager.mouseEnabled)
            {
                IsMouseVisible = false;
            }

            // Applies --mute at master level, separate from the music and effect volumes set
            // above.
            mute = startMuted;
            if(mute)
            {
                SafeSoundEffect.MasterVolume = 0;
            }
        }

        /// <summary>
        /// Reports whether the next token is missing or is another switch rather than a value for
        /// the current one. For example, with "--port --mute", --port reports no port number and
        /// leaves --mute queued, so it is still processed.
        /// </summary>
        private bool EndOfSubArguments(Queue<string> arguments)
        {
            return arguments.Count == 0 || arguments.Peek().StartsWith("--") || arguments.Peek().StartsWith("+");
        }

        /// <summary>
        /// Consumes the arguments as a queue. A switch that takes a value dequeues it only when
        /// EndOfSubArguments says one is present, so a missing value never swallows the next
        /// switch.
        /// </summary>
        private void ProcessCommandLine(string[] args)
        {
            var arguments = new Queue<string>(args);

            while (arguments.Count > 0)
            {
                string argument = arguments.Dequeue();

                // Only the switch is lowercased, so "--FullScreen" matches. Values that are
                // dequeued later keep their original case.
                switch (argument.ToLower())
                {
                    #region reach
                    case "--reach":
                        forceReachProfile = true;
                        break;
                    #endregion
                    #region mute
                    case "--mute":
                    case "--muted":
                        startMuted = true;
                        // Volume is silenced right away, and the override flag stops the
                        // constructor from restoring stored volumes.
                        SafeSoundEffect.MasterVolume = 0;
                        overrideLocalAudioSettings = true;
                        break;
                    #endregion
                    #region sfx only
                    // Only music is zeroed, and startMuted is cleared, so sound effects keep
                    // playing.
                    case "--sfxonly":
                        {
                            startMuted = false;
                            MusicManager.Volume = 0;
                            overrideLocalAudioSettings = true;
                            break;
                        }
                    #endregion
                    #region join
                    // Both join forms skip the menus, but they store the ID in different fields:
                    // startupJoinGame here and steam_startupJoinLobby for the "+" form. The "+"
                    // form is why EndOfSubArguments also treats "+" as the start of a new switch.
                    case "--join":
                        {
                            if (EndOfSubArguments(arguments))
                            {
                                System.Console.Error.WriteLine("No Lobby ID specified");
                            }
                            else
                            {
                                this.skipMenus = true;
                                this.startupJoinGame = arguments.Dequeue();
                            }
                        }
                        break;
                    case "+connect_lobby":
                        {
                            if (EndOfSubArguments(arguments))
                            {
                                System.Console.Error.WriteLine("No Lobby ID specified");
                            }
                            else
                            {
                                this.skipMenus = true;
                                this.steam_startupJoinLobby = arguments.Dequeue();
                            }
                        }
                        break;
                    #endregion
                    #region resolution
                    case "--resolution":
                    case "--res":
                    case "--r":
                        if (EndOfSubArguments(arguments))
                        {
                            System.Console.Error.WriteLine("No resolution specified");
                            break;
                        }

                        // Splits on a lowercase 'x' and drops empty parts, so "1280x720" and
                        // "1280xx720" both give two parts. "1280X720" gives one part and is
                        // rejected.
                        var res = arguments.Dequeue()
                            .Split(new[] {'x'}, StringSplitOptions.RemoveEmptyEntries);

                        if (res.Length != 2)
                        {
                            System.Console.Error.WriteLine("Invalid resolution format: must be [width]x[height]");
                            break;
                        }

                        {
                            int width, height;
                            // Both halves must parse as integers. Zero or negative values are
                            // stored anyway, but the constructor ignores them.
                            if (!int.TryParse(res[0], out width) || !int.TryParse(res[1], out height))
                            {
                                System.Console.Error.WriteLine("Invalid resolution format: width or height were not integers");
                                break;
                            }

                            startingWidth = width;
                            startingHeight = height;
                        }
                        break;
                    #endregion
                    #region Full Screen
                    case "--window":
                    case "--windowed":
                        startFullScreen = false;
                        break;
                    case "--fullscreen":
                        startFullScreen = true;
                        break;
                    #endregion
                    #region Port
                    case "--port":
                        if (EndOfSubArguments(arguments))
                        {
                            System.Console.Error.WriteLine("No port number specified");
                            break;
                        }

                        int port;
                        // Accepts 0 to 65535 inclusive. Anything else leaves userPort at -1.
                        if (!Int32.TryParse(arguments.Dequeue(), out port) || (port < 0 || port > 65535))
                        {
                            System.Console.Error.WriteLine("Invalid port specified");
                            break;
                        }

                        userPort = port;
                        break;
                    #endregion
                    #region noflash
                    case "--noflash":
                    case "--noflashes":
                    case "--noflashing":
                        disableFlashing = true;
                        break;
                    #endregion
                    default:
                        // The printed position is the zero-based index of the token just dequeued.
                        // For example, with args {"--reach", "--foo"}, the queue is empty after
                        // --foo, so 2 - 0 - 1 = 1.
                        System.Console.Error.WriteLine("Unrecognised command line parameter (position " + (args.Length - arguments.Count - 1) + ")");
                        break;
                }
            }
        }

        public bool IsBeta
        {
            get { return beta; }
        }

        /// <summary>
        /// Sets add-on flags from both store clients. A flag is only ever set to true here, so
        /// owning an add-on through either store is enough.
        /// </summary>
        private void SetContentBits()
        {
            // Steam check if you own them
            if(SteamIntegration.Available)
            {
                if (SteamApps.BIsDlcInstalled(new AppId_t(598510))) // Weapons
                {
                    exclusiveWeapons = true;
                }

                if (SteamApps.BIsDlcInstalled(new AppId_t(598800))) // OST
                {
                    exclusiveOst = true;
                }

                if (SteamApps.BIsDlcInstalled(new AppId_t(598801))) // Kunio-kun Kyoeiri
                {
                    exclusiveKunioRiki = true;
                }
            }

            // Galaxy check if you own them
            if(GalaxyIntegration.InUse)
            {
                if (GalaxyInstance.Apps().IsDlcInstalled(2102238282)) // Weapons
                {
                    exclusiveWeapons = true;
                }

                if (GalaxyInstance.Apps().IsDlcInstalled(1103136970)) // OST
                {
                    exclusiveOst = true;
                }

                if (GalaxyInstance.Apps().IsDlcInstalled(1948844459)) //  Kunio-kun Kyoeiri
                {
                    exclusiveKunioRiki = true;
                }
            }
            
            // Owning the weapons add-on forces beta off. The result is then copied into a static
            // field so code without a game instance can read it.
            if(exclusiveWeapons)
            {
                beta = false;
            }
            hackyStaticBetaBit = beta;
        }

        /// <summary>
        /// Time elapsed since the constructor stamped startTimeUTC.
        /// </summary>
        internal TimeSpan Uptime { get { return DateTime.UtcNow - startTimeUTC; } }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Audio is silenced first. Network shutdown then gets at most 1.5 seconds, because
        /// Wait(1500) returns after the timeout even if the task is unfinished, so exit is not held
        /// up.
        /// </summary>
        protected override void OnExiting(object sender, EventArgs args)
        {
            SafeSoundEffect.MasterVolume = 0;

            if(network != null)
            {
                network.Shutdown().Wait(1500);
            }

            // Allow normal operation
            base.OnExiting(sender, args);
        }

        protected override void Initialize()
        {
            Window.ClientSizeChanged += ClientSizeChanged;

            localSettings.GraphicsStateChanged += RecalculateZoomAndUpdateCameras;

            // Before a graphics change while windowed, the hosting form is set back to the Normal
            // state, which undoes a maximize or minimize.
            localSettings.BeforeGraphicsStateChanged += () =>
            {
                if (!graphics.IsFullScreen)
                {
                    ((System.Windows.Forms.Form)System.Windows.Forms.Control.FromHandle(this.Window.Handle)).WindowState = System.Windows.Forms.FormWindowState.Normal;
                }
            };

            // Registered before base.Initialize, which in XNA calls LoadContent, so the callbacks
            // exist before any content or background loading starts.
            Steam_InitCallbacks();

            base.Initialize();
        }

        #region Content      
        /// <summary>
        /// Does the real loading on the first call only. Any later call is routed to
        /// HandleGraphicsDeviceFailure instead of loading again.
        /// </summary>
        protected override void LoadContent()
        {
            if (didLoadContent)
            {
                HandleGraphicsDeviceFailure();
                return;
            }
            didLoadContent = true;


            standardFont = Content.Load<SpriteFont>("rcru");
            standardFont.LineSpacing = 10;

            thinFontJP = Content.Load<SpriteFont>("rcruthin");
            thinFontJP.LineSpacing = 10;

            // Started right after the fonts so the long loads run on worker threads while the rest
            // of this method runs and the splash plays.
            StartBackgroundLoading();
            
            achievementTracker = new AchievementTracker(easyAchievements);

            sb = new SpriteBatch(GraphicsDevice);
            // A public 1x1 white texture. Stretching and tinting it gives solid colored
            // rectangles.
            whitePixel = new Texture2D(GraphicsDevice, 1, 1);
            whitePixel.SetData(new[] { Microsoft.Xna.Framework.Color.White });
            fadeEffect = new FadeEffect(GraphicsDevice, Content);
            
            LoadDebugContent();

            #region Splash screen
            // The splash is a vertical strip of seven 35x31 cells at y = 0, 31, 62 and so on up to
            // 186. Each cell has origin (17, 15), which is 35/2 and 31/2 in integers, so every
            // cell draws centered. The trailing numbers are the per-frame counts passed to
            // AnimationFrame.
            Texture2D splashAtlas = Content.Load<Texture2D>("loading");
            var animation = new Pixel3D.Animations.Animation(true);

            animation.Frames.Add(new Pixel3D.Animations.AnimationFrame(new Pixel3D.Animations.Cel(new Sprite(splashAtlas,
                    new Microsoft.Xna.Framework.Rectangle(0, 0, 35, 31), new Microsoft.Xna.Framework.Point(17, 15))), 7));
            animation.Frames.Add(new Pixel3D.Animations.AnimationFrame(new Pixel3D.Animations.Cel(new Sprite(splashAtlas,
                    new Microsoft.Xna.Framework.Rectangle(0, 31, 35, 31), new Microsoft.Xna.Framework.Point(17, 15))), 2));
            animation.Frames.Add(new Pixel3D.Animations.AnimationFrame(new Pixel3D.Animations.Cel(new Sprite(splashAtlas,
                    new Microsoft.Xna.Framework.Rectangle(0, 62, 35, 31), new Microsoft.Xna.Framework.Point(17, 15))), 1));
            animation.Frames.Add(new Pixel3D.Animations.AnimationFrame(new Pixel3D.Animations.Cel(new Sprite(splashAtlas,
                    new Microsoft.Xna.Framework.Rectangle(0, 93, 35, 31), new Microsoft.Xna.Framework.Point(17, 15))), 1));
            animation.Frames.Add(new Pixel3D.Animations.AnimationFrame(new Pixel3D.Animations.Cel(new Sprite(splashAtlas,
                    new Microsoft.Xna.Framework.Rectangle(0, 124, 35, 31), new Microsoft.Xna.Framework.Point(17, 15))), 2));
            animation.Frames.Add(new Pixel3D.Animations.AnimationFrame(new Pixel3D.Animations.Cel(new Sprite(splashAtlas,
                    new Microsoft.Xna.Framework.Rectangle(0, 155, 35, 31), new Microsoft.Xna.Framework.Point(17, 15))), 2));
            animation.Frames.Add(new Pixel3D.Animations.AnimationFrame(new Pixel3D.Animations.Cel(new Sprite(splashAtlas,
                    new Microsoft.Xna.Framework.Rectangle(0, 186, 35, 31), new Microsoft.Xna.Framework.Point(17, 15))), 2));

            splashScreen = new AnimationPlayer(animation);
            #endregion
            
            // Cameras need sizes before the first Draw, which uses rootCamera for the splash.
            UpdateCameraWindows();
            
            localSettings.defaultFont = standardFont;

            // A stored retrosity of -1 or below skips post-processing.
            if (localSettings.retrosity > -1)
            {
                ApplyPostProcessChanges(localSettings.retrosity);
                ApplyPostProcessChanges(localSettings.retrosity);
            }
            
            base.LoadContent();
        }

        public bool DidFinishLoading { get; private set; }

        /// <summary>
        /// Before loading finishes, only the splash animation advances. The game update runs only
        /// after InitializeAfterLoadScreen.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (DidFinishLoading)
            {
                GameUpdate(gameTime);
            }
            else
            {
                #region Update splash screen
                splashScreen.Tick();
                #endregion

                if (backgroundLoadTask.IsCompleted)
                {
                    if (!DidFinishLoading)
                    {
                        // Waiting on a task that has already completed returns at once if it
                        // succeeded. If it faulted, it rethrows the background error here, on the
                        // game thread.
                        backgroundLoadTask.Wait();
                    }

                    DidFinishLoading = true;

                    // Runs once, because DidFinishLoading is already true on the next frame and
                    // that frame takes the other branch.
                    InitializeAfterLoadScreen();
                }
            }
        }

        /// <summary>
        /// The game view clears to black and the splash clears to dark grey (31, 31, 31). The
        /// splash is drawn centered on rootCamera's display bounds.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            if (DidFinishLoading)
            {
                GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.Black);
                GameDraw();
            }
            else
            {
                GraphicsDevice.Clear(new Microsoft.Xna.Framework.Color(31, 31, 31));
                #region Splash screen rendering
                // PointClamp sampling keeps the pixel-art splash crisp at any zoom.
                sb.Begin(SpriteSortMode.Deferred, null, Microsoft.Xna.Framework.Graphics.SamplerState.PointClamp, null, null, null, rootCamera.ViewMatrix);
                // Only layer 0 of the current frame is drawn. Each splash frame was built with a
                // single cel.
                var s = splashScreen.CurrentFrame.layers[0].spriteRef.ResolveRequire();
                sb.Draw(s.texture, rootCamera.DisplayBounds.Center.AsVector2(), s.sourceRectangle, Microsoft.Xna.Framework.Color.White, 0,
                    s.DrawOrigin, 1f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                sb.End();
                #endregion
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// After presenting, sampler slots 0 to 2 are cleared so no texture from this frame stays
        /// bound into the next.
        /// </summary>
        protected override void EndDraw()
        {
            base.EndDraw();

            GraphicsDevice.Textures[0] = null;
            GraphicsDevice.Textures[1] = null;
            GraphicsDevice.Textures[2] = null;

            // The manager is null until background loading assigns it, so frames presented during
            // the splash are not reported.
            if (imageBundleManager != null)
            {
                imageBundleManager.PresentedFrame();
            }
        }

        /// <summary>
        /// Builds the loading task graph. The serializer's static setup starts on this thread. Move
        /// tables wait on StateProvider, and traits wait on move tables. The texture bundle loads
        /// alongside these. Definitions depend on all of them and hand back asset and audio tasks
        /// through out parameters. backgroundLoadTask completes only when every listed task has
        /// completed, and it then publishes the results to fields.
        /// </summary>
        private void StartBackgroundLoading()
        {
            Serialization.Serializer.BeginStaticInitialize(Engine.EngineSerialization.serializeAssemblies, Type.EmptyTypes, false);

            var stateProvider = Task.Factory.StartNew(() => 
            {
                StateProvider.Setup(new[] { typeof(StateProvider).Assembly });
            });

            // ContinueWith runs even if the earlier task faulted. t.Wait() rethrows
            // StateProvider's error so move-table setup does not continue on a broken state.
            var moveTable = stateProvider.ContinueWith(t =>
            {
                t.Wait();
                MoveTable.SetupCharacterMoveTables(new[] { typeof(Engine.Actors.Character).Assembly });
            });

            // Reads traits.rcru next to the executable and uses the move tables that the previous
            // step set up.
            var traits = moveTable.ContinueWith(t =>
            {
                return Engine.AI.AllPersonalities.LoadPackage(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "traits.rcru"), MoveTable.AllMoveTables);
            });

            // Runs alongside the StateProvider chain. Reads textures.rcru next to the executable.
            var imageBundleManagerTask = Task.Factory.StartNew(() =>
            {
                return new Pixel3D.Animations.Serialization.ImageBundleManager(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "textures.rcru"), MagicNumbers.Textures, GraphicsDevice);
            });

            var definitionsTask = Engine.Definitions.Create(Content.ServiceProvider, GraphicsDevice, stateProvider, moveTable, imageBundleManagerTask, traits,
                out var assetManagerTask, out var readAudioPackageTask);

            // Depends only on the definitions task, so writing the serialized copy overlaps with
            // audio decoding.
            var writeOutSerializedDefinitions = definitionsTask.ContinueWith(dt =>
            {
                SerializeDefinitions(dt.Result);
            });

            // Decodes the background music once the audio package has been read.
            var decompressBgm = readAudioPackageTask.ContinueWith(rapt =>
            {
                Engine.OggVorbis.ReadAudioPackage.DecodeVorbisData(rapt.Result);
            });

            // The asset manager field is assigned inside a continuation that is itself in the
            // waited list, so it is set before the final step runs. WaitAll rethrows any faults
            // from the list as one AggregateException, which surfaces through backgroundLoadTask
            // in Update.
            backgroundLoadTask = Task.Factory.ContinueWhenAll(new Task[] { imageBundleManagerTask, moveTable, definitionsTask, writeOutSerializedDefinitions,
                decompressBgm, assetManagerTask.ContinueWith(amt => assetManager = amt.Result)},
                tasks =>
                {
                    // May report errors
                    Task.WaitAll(tasks);

                    // These fields are written on a worker thread. Update reads them only after
                    // seeing backgroundLoadTask completed. SetCanLoadTextures is called only after
                    // every dependency is done.
                    definitions = definitionsTask.Result;
                    imageBundleManager = imageBundleManagerTask.Result;
                    imageBundleManager.SetCanLoadTextures();
                });
        }

        /// <summary>
        /// Returns a placeholder string until the background load has created the image bundle
        /// manager, and the manager's statistics after that.
        /// </summary>
        public string GetTextureStats()
        {
            // Only hits this when we haven't started loading textures yet
            if (imageBundleManager == null)
            {
                return "(not started)";
            }
            return imageBundleManager.GetStatistics();
        }
        #endregion
    }
}
