/*
 * Finishes startup after the load screen by building the drawing, localization, UI and
 * screen-manager contexts, then creating the running game from the startup options.
 * InitializeAfterLoadScreen must run first: GameBeginRun, called at its end, reads uiContext and
 * screenManager. GameBeginRun repairs unset input profiles, builds a fresh save, sets flags on the
 * shared GameState, places players in the fallback level and then in the target level, creates the
 * HUD and local context, and queues the intro screens unless menus are skipped. LoadDebugContent
 * picks a debug font with a fallback, and HandleGraphicsDeviceFailure stops the clock, reports the
 * failure and exits.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Pixel3D;
using Pixel3D.Animations;
using Serialization.Context;
using Common;
using RCRU.Engine;
using RCRU.Engine.Levels;
using RCRU.Engine.Actors;
using RCRU.Engine.Story;
using RCRU.Screens;
using RCRU.Engine.LocalData;
using RCRU.Engine.Audio;
using fwd.rollback;
using NetworkXNA;

namespace RCRU
{
	public partial class RCRUGame : Microsoft.Xna.Framework.Game, IAcceptsDesyncDumps
	{
		/// <summary>
		/// The order matters: screenManager needs uiContext, the camera recalculation needs
		/// screenManager, and GameBeginRun runs last because it uses both.
		/// </summary>
		void InitializeAfterLoadScreen()
		{
			// XNA's fixed time step is set to the rollback frame length, so one Update call
			// matches one rollback frame.
			TargetElapsedTime = RollbackDriver.FrameTime;

			fixupXnaClock = new FixupXNAClock(this);

			// An empty or whitespace name is replaced by the localized default and saved at once,
			// so it is kept on later launches.
			if (string.IsNullOrWhiteSpace(localSettings.playerName))
			{
				localSettings.playerName = definitions.GetSingleString(Symbols.DefaultPlayerName, localSettings.language);
				localSettings.WriteToFile();
			}

			Effect bse = Content.Load<Effect>("BlinkableSprite");
			Effect sme = Content.Load<Effect>("ShadowMaskEffect");
			Effect de = Content.Load<Effect>("Doctor");
			drawContext = new CustomDrawContext(
				definitions,
				localSettings,
                achievementTracker.storage,
				sb,
				bse,
				sme,
				fadeEffect,
				de,
				standardFont,
                thinFontJP,
                whitePixel);

			loc = new LocalLocalizationProvider(definitions, localSettings);

			uiContext = new UIContext()
            {
				definitions = definitions,
				standardFont = standardFont,
				thinFontJP = thinFontJP,
				localSettings = localSettings,
				audioPlayer = new LocalAudioPlayer(definitions),
				loc = loc
			};

			screenManager = new ScreenManager(this, uiContext, definitions, localSettings);

			screenManager.LoadContent(fadeEffect, standardFont, thinFontJP, achievementTracker.storage);
			RecalculateZoomAndUpdateCameras();

            achievementTracker.storage.ReceiveAchievement += ReceiveAchievement;

			rainDrops = new RainDrops(definitions.effects, definitions.GetSound(definitions.GetCue(CueName.Rain), 0));
			rainfallPlayer = new AnimationPlayer(definitions.effects[new TagSet(Symbols.Rain)]);

			GameBeginRun();
		}



		/// <summary>
		/// This reads the language from gameStateManager.GameState, so it relies on GameBeginRun
		/// having created gameStateManager. The clock is stopped before the blocking message box is
		/// shown.
		/// </summary>
		void HandleGraphicsDeviceFailure()
		{
            fixupXnaClock.EmergencyStop();
            MessageBox.Show(definitions.GetSingleString(Symbols.GraphicsDeviceFailText, gameStateManager.GameState.language), definitions.GetSingleString(Symbols.GraphicsDeviceFailTitle, gameStateManager.GameState.language), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			Exit();
		}



		void LoadDebugContent()
		{
            // Checking that the file exists avoids a load exception when the font is absent. A
            // file that exists but fails to load is caught below.
            bool debugFontExists = File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Content.RootDirectory, "DebugFontSmall.xnb"));

            if(debugFontExists)
            {
                try //try to load special debug font, use normal font as backup
                {
                    debugFontSmall = Content.Load<SpriteFont>("DebugFontSmall");
                }
                catch
                {
                    debugFontSmall = null;
                }
            }

            // This covers both the missing file and the failed load, so debugFontSmall is never
            // left null before DisplayText is built.
            if (debugFontSmall == null) //fall to standard font
            {
                debugFontSmall = Content.Load<SpriteFont>("rcru");
            }

			dt = new DisplayText(GraphicsDevice, debugFontSmall, Color.White * 0.7f);
			// The crosshair uses a 1x1 texture created at runtime rather than loaded content.
			crosshair = new Sprite(new Texture2D(GraphicsDevice, 1, 1));
		}


		private void ReceiveAchievement(string symbol)
		{
		}


		bool IsInLocalMenu => screenManager.HasPureLocalScreen();
		
		/// <summary>
		/// Runs once, from InitializeAfterLoadScreen. Binding repairs are written to disk in a
		/// single call at the end, and only if something changed.
		/// </summary>
		private void GameBeginRun()
		{
            bool binds_dirty = false;
            // An index of -1 means no keyboard profile is selected. If no profiles exist, the
            // defaults are created. Otherwise the first one is selected.
            if (localSettings.inputBindings.KeyboardProfileIndex == -1)
            {
                if (localSettings.inputBindings.KeyboardProfiles.Count == 0)
                {
                    localSettings.inputBindings.SetDefaultKeyboardProfiles();
                }
                else
                {
                    localSettings.inputBindings.KeyboardProfileIndex = 0;
                }
                binds_dirty = true;
            }
            // This only runs when all four pad slots are -1. If any slot is set, every slot is
            // left as it is.
            if (localSettings.inputBindings.GamePadProfileIndices[0] == -1 && localSettings.inputBindings.GamePadProfileIndices[1] == -1 &&
                localSettings.inputBindings.GamePadProfileIndices[2] == -1 && localSettings.inputBindings.GamePadProfileIndices[3] == -1)
            {
                if (localSettings.inputBindings.GamePadProfiles.Count == 0)
                {
                    localSettings.inputBindings.SetDefaultGamepadProfiles();
                }
                else
                {
                    localSettings.inputBindings.GamePadProfileIndices[0] = 0;
                    localSettings.inputBindings.GamePadProfileIndices[1] = 0;
                    localSettings.inputBindings.GamePadProfileIndices[2] = 0;
                    localSettings.inputBindings.GamePadProfileIndices[3] = 0;
                }
                binds_dirty = true;
            }
            if(binds_dirty)
            {
                localSettings.inputBindings.WriteToFileAndSync();
            }

			// A new save is always built. Only when a starting save file name was given does it
			// take that name and become the current save.
			SaveGame save = SaveGame.NewGame(uiContext.definitions, localSettings.language, beta, exclusiveKunioRiki);
            if (this.startingSaveFileName != null)
            {
                save.filename = this.startingSaveFileName;
				localSettings.currentSave = save;
            }

            // Example: with startingPlayers = 2 and startingCharacters holding one name that fails
            // to parse, player 0 falls back to Alex, and player 1, beyond the array, is also Alex.
            // Whatever character is chosen is unlocked in the save.
            CharacterType[] startPlayers = new CharacterType[startingPlayers];
            for(int i = 0; i < startingPlayers; i++)
            {
                CharacterType startCharacter;
                if (startingCharacters != null && i < startingCharacters.Length)
                {
                    if(!Enum.TryParse<CharacterType>(startingCharacters[i], ignoreCase: true, result: out startCharacter))
                    {
                        startCharacter = CharacterType.Alex;
                    }
                }
                else
                {
                    startCharacter = CharacterType.Alex;
                }
                startPlayers[i] = startCharacter;
                save.unlocks.Unlock(startCharacter);
            }

			var idet = new InstanceNetworkDetector(this);

			this.gameStateManager = new GameStateManager(save, definitions, definitionTable, gameCamera, localSettings, achievementTracker);

			// Explicit story progress wins over the beta act 1 conditions. With neither, the
			// progress GameStateManager built from the save is kept.
			if (storyProgress != null) //existing conditions
			{
				gameStateManager.GameState.storyProgress = storyProgress;
			}
			else if (beta) //beta: unlock the required conditions for act 1
			{
				var sp = new StoryProgress();
				sp.SetAct1Conditions();
				gameStateManager.GameState.storyProgress = sp;
			}
            gameStateManager.OnGameStateChange += GameStateChanged;

			ambientSoundManager = new AmbientSoundManager(gameStateManager.GameState);

			Level firstLevel = definitions.VeryBoringLevel;
            Level targetLevel = null;
			String levelSpawn = null;

			gameStateManager.GameState.beta = this.beta;
			gameStateManager.GameState.exclusiveWeapons = this.exclusiveWeapons;
			gameStateManager.GameState.exclusiveKunioRiki = this.exclusiveKunioRiki;
			gameStateManager.GameState.exclusiveOst = this.exclusiveOst;
			gameStateManager.GameState.alwaysWeather = this.alwaysWeather;
			gameStateManager.GameState.peaceful = this.peaceful;
			gameStateManager.GameState.storyOnRails = this.storyOnRails;
			gameStateManager.GameState.fixedDifficulty = this.fixedDifficulty;

            string specifiedLevel;
			// The level key is normalized: "..\\levels\\park" has every "..\\" removed and becomes
			// "levels\\park", a bare "park" becomes "levels\\park", and a path with a backslash is
			// used as is. An unknown key falls back to firstLevel, and the spawn name is then
			// dropped.
			if (!string.IsNullOrWhiteSpace(startingLevel))
			{
				if (startingLevel.StartsWith(".."))
				{
					specifiedLevel = startingLevel.Replace("..\\", "");
				}
				else if (!startingLevel.Contains('\\'.ToString()))
				{
					specifiedLevel = $"levels\\{startingLevel}";
				}
				else
				{
					specifiedLevel = startingLevel;
				}

				if (!definitions.levels.TryGetValue(specifiedLevel, out targetLevel))
				{
					targetLevel = firstLevel;
				}
				else
				{
					levelSpawn = startingLevelSpawn;
				}
			}

			// With no starting level given, targetLevel is still null here, so VeryBoringLevel is
			// used.
			targetLevel = targetLevel ?? definitions.VeryBoringLevel;

			if (targetLevel.playerSpawns == null || targetLevel.playerSpawns.Count == 0)
			{
				// Application.Exit does not stop this method, so the return is needed to keep the
				// rest from running on a level without spawns.
				MessageBox.Show("Cannot continue; specified level does not have at least one player spawn!");
				Application.Exit();
				return;
			}

			var updateContext = new UpdateContext(gameCamera, localSettings, gameStateManager.soundRollbackManager, achievementTracker);
            // The context is filled with no input and marked as a prediction before the level
            // changes below use it.
            gameStateManager.GameState.FillUpdateContextNoInput(updateContext, isPrediction: true);

			gameStateManager.GameState.SetAsCurrentLevel(firstLevel, levelSpawn, updateContext);

			if (startingWeaponType != null)
			{
				var players = gameStateManager.GameState.GetAllPlayers(true);
				foreach (var p in players)
				{
					p.EquipWeapon(updateContext, (WeaponType)startingWeaponType, false);
				}
			}


			// A save with no last level records firstLevel, which happens before the move to the
			// target level.
			if (this.gameStateManager.GameState.storyProgress.lastLevel == null)
			{
				this.gameStateManager.GameState.storyProgress.lastLevel = firstLevel;
			}

			gameStateManager.GameState.SetAsCurrentLevel(targetLevel, levelSpawn, updateContext);

			if (!skipMenus)
				gameStateManager.GameState.currentMusic = null; // Force a recalculation of the current audio state, and start playing the music for whatever level this character is currently on



			// The handler was subscribed above, so calling it directly applies the state set up
			// here without waiting for a later change.
			GameStateChanged();


			hud = new HUD(uiContext, this);
            hud.SetDropInSource(save.unlocks);
            uiContext.hud = hud;

            hud.ScreenManager = screenManager;

			hud.LoadContent();

			localUpdateContext = new LocalContext(
				localSettings,
				gameStateManager,
				null,
				idet);

			localUpdateContext.FillLocalUpdateContext(
				gameStateManager.GameState,
				default(MultiInputState),
				default(MultiInputState),
				true);

            // Players added during setup are removed for the menus. The bumper screens are
            // chained, each built with the one it leads to, so adding only the licensor screen
            // runs licensor, Calrinia, controller and then title in turn.
            if (!skipMenus)
			{
				gameStateManager.LocalRemoveAllPlayers();

				TitleScreen titleScreen = new TitleScreen(uiContext, localUpdateContext, this, TitleScreen.TitleState.None);
				ControllerScreen cs = new ControllerScreen(uiContext, localUpdateContext, this, titleScreen, uiContext.definitions.bumperScreens[new TagSet("title", "controller")]);
				CalriniaScreen cns = new CalriniaScreen(uiContext, localUpdateContext, this, cs, uiContext.definitions.bumperScreens[new TagSet("title", "calrinia")]);
				LicensorScreen ls = new LicensorScreen(uiContext, localUpdateContext, this, cns, uiContext.definitions.bumperScreens[new TagSet("title", "licensor")]);

				screenManager.AddScreen(ls);
			}


			// A Steam lobby join given at startup takes priority. A plain startup join is
			// processed only when there is none.
			if (steam_startupJoinLobby != null)
			{
				Steam_ProcessStartupJoinLobby();
			}
			else if (startupJoinGame != null)
			{
				this.ProcessStartupJoinGame();
			}
		}
	}
}
