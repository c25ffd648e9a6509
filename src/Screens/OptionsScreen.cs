/*
 * Runs an options screen over either the title screen or an in-game menu, with an animated Alex in
 * the background and the option menus drawn on top. HandleInput sends input to an open submenu
 * (pureLocalHost) or to the title-screen menu (localHost). When the options list stays the host
 * across two calls, it opens the chosen submenu. When no modal is showing, it opens confirmation
 * or capture modals. Navigation input refills activityWindow, which UpdateScreen counts down to
 * turn Alex toward the menu and back. DismissScreen sets exitCued, after which UpdateScreen plays
 * the end animation and then calls ForceExit to restore the parent screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Pixel3D;
using Pixel3D.Animations;
using RCRU.Engine;
using RCRU.Helpers;
using RCRU.Engine.LocalData;
using RCRU.Engine.UI;
using RCRU.Engine.UI.Options;
using RCRU.Screens.Modals;
using Common;
using RCRU.Engine.Controllers;
using fwd.rollback;

namespace RCRU.Screens
{
	internal class OptionsScreen : HostLinkedLocalScreen<OptionsMenu>
	{
        /// <summary>
		/// About how many frames alex waits after the player gives input
		/// to stop fidgeting
		/// </summary>
        private const int ActivityWindow = 60;

        /// <summary>
        /// count down until alex stops fidgeting
        /// </summary>
		private int activityWindow;
        /// <summary>
        /// Plays the background frames for Alex; Set replaces what is playing and Add queues the
        /// next animation after it.
        /// </summary>
        private AnimationSequencer background;
        private Animation start, idle, end, turnToward, turnBack, turnIdle;

        /// <summary>
        /// Once set, HandleInput ignores all input, DrawScreen stops drawing menus, and
        /// UpdateScreen only ticks the end animation.
        /// </summary>
        private bool exitCued;

		/// <summary>
		/// Cue animation and wait for buttons to be released before exiting
		/// </summary>
		private void DismissScreen(PlayerIndex player)
		{
			// A localHost playerIndex of -1 or -9 lets any player dismiss the screen; otherwise
			// only the player with that index can.
			bool dismiss = false;
			if (localHost.playerIndex == -1 || localHost.playerIndex == -9)
				dismiss = true;
			else if (localHost.playerIndex == (int)player)
				dismiss = true;

			if (dismiss)
			{
				activityWindow = ActivityWindow;
				exitCued = true;
				localHost.Hide();
			}
		}

        /// <summary>
        /// Alex's current behavior on screen
        /// </summary>
        private enum AlexState
        {
            /// <summary>
            /// Interested means Alex has turned toward the menu; Disinterested means he is in the
            /// plain idle loop.
            /// </summary>
            Interested, Disinterested
        }
        private AlexState alexState;

		protected override void Initialize()
		{
            // Starting Disinterested means the first navigation input runs the turn-toward
            // sequence.
            alexState = AlexState.Disinterested;
            start = this.uiContext.definitions.optionsScreen[new TagSet("start")];
            end = this.uiContext.definitions.optionsScreen[new TagSet("end")];
            idle = this.uiContext.definitions.optionsScreen[new TagSet("idle")];
            turnToward = this.uiContext.definitions.optionsScreen[new TagSet("turn", "toward")];
            turnIdle = this.uiContext.definitions.optionsScreen[new TagSet("turn", "idle")];
            turnBack = this.uiContext.definitions.optionsScreen[new TagSet("turn-back")];
            // The start animation plays once, and idle is queued to follow it.
            this.background = new AnimationSequencer(new AnimationPlayer(start));
			this.background.AddWithoutRestart(idle, null);
			this.uiContext.audioPlayer.PlayMenuMusic(CueName.TitlesMusic, /* loop: */ true, /* resume: */ false);
		}

		protected override void UpdateScreen(GameMenu gameMenu)
		{
			// Ticked every frame, including while exiting, so the end animation can finish.
			background.Tick(this.uiContext.audioPlayer);

			if (exitCued)
			{
				// Animate alex to say goodbye and leave
				background.SetWithoutRestart(end, null, true);

				// Waits for the end animation to finish; the IsExiting check keeps ForceExit from
				// being called again on later frames.
				if (background.Done && !IsExiting)
				{
					ForceExit(gameMenu);
				}
				// Returning here skips the fidget logic and the base update for the rest of the
				// exit.
				return;
			}

			// PureLocalHost has it's own update because it can be independent of the GameMasterMenu
			if (pureLocalHost != null) 
				pureLocalHost.Update(game.gameStateManager.updateContext, game.gameStateManager.GameState.definitions);

			// Fidget around with Alex
			if (activityWindow > 0)
			{
				// Example: a menu move sets activityWindow to 60; the next update clears the
				// sequencer, plays turnToward then turnIdle and marks Alex Interested; each update
				// lowers the count, and any further move refills it to 60.
				switch (alexState)
				{
					case AlexState.Disinterested:
						background.Clear();
						background.SetWithoutRestart(turnToward, null, true);
						background.AddWithoutRestart(turnIdle, null);
						alexState = AlexState.Interested;
						break;
					
					case AlexState.Interested:
						break;
				}

				// After about 60 updates with no navigation, the count reaches 0 and the else
				// branch below runs.
				activityWindow--;
			}
			// Stop fidgeting and go back to normal
			else
			{
				if (alexState == AlexState.Interested)
				{
					// Runs only once per turn, because the state goes back to Disinterested right
					// after.
					background.SetWithoutRestart(turnBack, null, true);
					background.AddWithoutRestart(idle, null);
					alexState = AlexState.Disinterested;
				}
			}
            base.UpdateScreen(null);
		}

		protected override void DrawScreen(DrawableGameMenu gameMenu)
		{
			// The background is drawn even while exiting, so the goodbye animation stays visible.
			Draw(this.background.CurrentFrame, Position.Zero, false);

			bool tryDraw = !exitCued && !IsExiting;
			if (tryDraw)
			{
				// When a SimulationGameplaySettingsMenu is the host, the screen keeps drawing even
				// if SetHostOrForceExit fails.
				bool isSettings = gameMenu == null ||
					!(gameMenu.host is SimulationGameplaySettingsMenu);

				if (!fromTitleScreen && !SetHostOrForceExit(gameMenu))
				{
					// This early return also skips base.DrawScreen.
					if (isSettings)
						return;
				}

				// If the PureLocalHost isn't null, then we only draw it...
				if (pureLocalHost != null)
				{
					// draw from GameplaySettingsMenu
					pureLocalHost.Draw(DrawContext, true, true, true);
				}
				// This is the options menu on top of the title screen...
				else if (fromTitleScreen)
				{
					// Drawn only when no submenu is open.
					localHost.Draw(DrawContext, true, true, true);
				}
				else if (gameMenu != null)
				{
					gameMenu.Draw(DrawContext, true, true, true);
				}
			}

			base.DrawScreen(null);
		}

        /// <summary>
        /// True while a submenu is open, or on the title screen when a localHost was given.
        /// </summary>
        public override bool IsAPureLocalScreen
        {
            get
            {
                if (pureLocalHost != null)
                {
                    return true;
                }
                else if (fromTitleScreen && localHost != null)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Set only when the constructor receives a localHost.
        /// </summary>
        public readonly bool fromTitleScreen;
        /// <summary>
        /// Full type name of the host seen at the end of the last HandleInput; a submenu opens only
        /// when this matches the current host, so the call right after a submenu closes cannot open
        /// another one.
        /// </summary>
        public string lastHost;
        /// <summary>
        /// Submenu host, created lazily by LazyGetPureLocalHost and set back to null once its host
        /// is an OptionsMenu again.
        /// </summary>
        public DrawableGameMenu pureLocalHost;

		public OptionsScreen(UIContext uiContext, RCRUGame game, LocalScreen parent, OptionsMenu menu, int playerIndex = -1, LocalContext localContext = null, DrawableGameMenu localHost = null) 
			: base(uiContext, game, parent, playerIndex, menu)
		{
			this.localContext = localContext;

			// Without a localHost, fromTitleScreen stays false and SetHostOrForceExit drives
			// drawing and input from the game menu.
			if (localHost != null)
			{
				fromTitleScreen = true;
				this.localHost = localHost;
			}

			Initialize();
		}

		public static DrawableGameMenu CreateLocalHost(bool fromTitleScreen)
		{
			// The DrawableGameMenu and its OptionsMenu refer to each other: the menu is built with
			// g, then set as g.host.
			var g = new DrawableGameMenu();
			var h = new OptionsMenu(g, new Pixel3D.Position(-174, 183, 0), fromTitleScreen);
			g.host = h;
			return g;
		}

		public override void HandleInput(GameMenu gameMenu, MultiInputState currentInput, MultiInputState lastInput)
		{
			if (exitCued)
				return;

			// Same rule as in DrawScreen: a failed SetHostOrForceExit stops input unless a
			// SimulationGameplaySettingsMenu is the host.
			bool tryHandle = gameMenu == null ||
				!(gameMenu.host is SimulationGameplaySettingsMenu);

			if (!fromTitleScreen &&
				!SetHostOrForceExit(gameMenu))
			{
				if (tryHandle)
					return;
			}

			if (pureLocalHost != null)
			{
				// The submenu takes the localHost player index, which is -1 after a submenu is
				// opened below, so any player can control it.
				pureLocalHost.playerIndex = localHost.playerIndex;
				// The group exit check runs first; the menu sees the input only if that check did
				// not handle it.
				if (!TryExitSubMenuForGroup(localContext, pureLocalHost, currentInput, lastInput))
				{
					pureLocalHost.HandleInput(localContext, uiContext.definitions, uiContext.audioPlayer,
						uiContext.loc);
				}
			}
			else if (fromTitleScreen)
			{
				bool handled = TryExitSubMenuForGroup(localContext, localHost, currentInput, lastInput);
				if (!handled)
				{
					localHost.HandleInput(localContext, uiContext.definitions,
						 uiContext.audioPlayer, uiContext.loc);
				}
			}

			// The selection comes from the open submenu first, then the title-screen menu, then
			// the game menu, and is -1 when none exists.
			sbyte selectedItemIndex = pureLocalHost != null ? 
				pureLocalHost.selectedItemIndex :
				fromTitleScreen ? 
				localHost.selectedItemIndex :
				gameMenu != null ? 
				gameMenu.selectedItemIndex :
				(sbyte)-1;

			// A submenu returns by putting an OptionsMenu back as its host. Dropping the submenu
			// and clearing the selection to -1 keeps the returning press from choosing an options
			// entry.
			if (pureLocalHost?.host is OptionsMenu)
			{
				pureLocalHost = null;
				localHost.selectedItemIndex = -1;
				return;
			}

			// With a playerIndex of -9, the title-screen options close on this input, as player
			// one.
			if (!IsExiting &&
				fromTitleScreen && localHost.playerIndex == -9)
			{
				// PressFire, PressStart symbol detects input and dismisses the screen ...
				DismissScreen(PlayerIndex.One);
			}

			// ALL OF THESE MODALS ARE MUTUALLY EXCLUSIVE.. but pure local hosts,
			// gameMenu, and localHost are not mutually exclusive. Ensure to handle
			// each case properly within all of the modal screen branches.

			if (!ScreenManager.HasModal)
			{
				// Picks the player index for the modal from the first non-null host.
				var r = pureLocalHost ?? gameMenu ?? localHost;

				if (pureLocalHost != null)
				{
					// Reset to defaults modal...
					if (pureLocalHost.host is IResetToDefaults)
					{
						var h = (IResetToDefaults)pureLocalHost.host;
						if (h.IsWaitingToReset)
						{
							// The modal width is 15 plus the pixel width of the localized label;
							// for example, a label measuring 120 pixels gives 135.
							int x = 15 + (int)uiContext.defaultFont.MeasureString(
								this.uiContext.definitions.GetSingleString(Symbols.ResetToDefaults,
								uiContext.localSettings.language)).X;

							var dgm = new DrawableGameMenu();
							var m = new ResetToDefaultsModal(h, x, /* parent: */ this);
							dgm.host = m;
							dgm.playerIndex = r.playerIndex;
							var screen = new ModalScreen(
								uiContext,
								game,
								localContext,
								dgm
							);

							screen.Show(dgm, playerIndex: r.playerIndex);
							ScreenManager.AddScreen(screen);
						}
					}

					// Abandon Changes Modal
					if (pureLocalHost.host is IAbandonChanges)
					{
						var h = (IAbandonChanges)pureLocalHost.host;
						// Opened only when the submenu reports unsaved changes.
						if (h.IsDirty)
						{
							int x = 15 + (int)uiContext.defaultFont.MeasureString(
								this.uiContext.definitions.GetSingleString(Symbols.AbandonChanges, 
									uiContext.localSettings.language)).X;

							var dgm = new DrawableGameMenu();
							var m = new AbandonChangesModal(h, x, screen: this);
							dgm.host = m;
							dgm.playerIndex = r.playerIndex;
							var screen = new ModalScreen(
								uiContext,
								game,
								localContext,
								dgm
							);

							screen.Show(dgm, playerIndex: r.playerIndex);
							ScreenManager.AddScreen(screen);
						}
					}

					// Keep Graphics settings modal?
					GraphicsSettingsMenu graph = 
						pureLocalHost.host 
						as GraphicsSettingsMenu;
					// Asks whether to keep the new graphics settings after they have changed.
					if (graph != null && graph.GraphicsDidChange)
					{
						int x = 15 + (int)uiContext.defaultFont.MeasureString(
								this.uiContext.definitions.GetSingleString(Symbols.KeepChanges, 
								uiContext.localSettings.language)).X;

						var dgm = new DrawableGameMenu();
						var m = new KeepGraphicsChangesModal(this, graph, x);
						dgm.host = m;
						dgm.playerIndex = pureLocalHost.playerIndex;
						var screen = new ModalScreen(
							uiContext,
							game,
							localContext,
							dgm
						);

						// Player 224 copied localHost.playerIndex into pureLocalHost, so this
						// index matches the one set on dgm.
						screen.Show(dgm, playerIndex: localHost.playerIndex);
						ScreenManager.AddScreen(screen);
					}

					// Delete gamepad profile modal...
					EditGamePadMappingMenu gp = 
						pureLocalHost.host as EditGamePadMappingMenu;
					if (gp != null && !gp.IsReadOnly)
					{
						// Row 0 of a writable gamepad profile opens the delete modal; rows above 0
						// capture a new button for that row's tags.
						if (selectedItemIndex == 0)
						{
							var dgm = new DrawableGameMenu();
							var m = new DeleteGamePadProfileModal(this, pureLocalHost, gp);
							dgm.host = m;
							dgm.playerIndex = pureLocalHost.playerIndex;
							ModalScreen screen = new ModalScreen(
								uiContext,
								game,
								localContext,
								dgm
							);

							screen.Show(dgm, playerIndex: pureLocalHost.playerIndex);
							ScreenManager.AddScreen(screen);
						}

						// capture pad input modal
						if (selectedItemIndex > 0)
						{
							var dgm = new DrawableGameMenu();
							var m = new CaptureGamePadInputModal(this, pureLocalHost, gp, 
								selectedItemIndex, gp.GetButtonTags(selectedItemIndex));
							dgm.host = m;
							dgm.playerIndex = pureLocalHost.playerIndex;
							ModalScreen screen = new ModalScreen(
								uiContext,
								game,
								localContext,
								dgm
							);

							screen.Show(dgm, playerIndex: pureLocalHost.playerIndex);
							ScreenManager.AddScreen(screen);
						}
					}

					// Delete keyboard profile...
					EditKeyboardMappingsMenu ko =
						pureLocalHost.host as EditKeyboardMappingsMenu;
					// Only row 0 of a writable keyboard profile list opens the delete modal.
					if (ko != null && 
						!ko.IsReadOnly && selectedItemIndex == 0)
					{
						var dgm = new DrawableGameMenu();
						var m = new DeleteKeyboardProfileModal(this, pureLocalHost, ko);
						dgm.host = m;
						dgm.playerIndex = pureLocalHost.playerIndex;
						ModalScreen screen = new ModalScreen(
							uiContext,
							game,
							localContext,
							dgm
						);

						screen.Show(dgm, playerIndex: pureLocalHost.playerIndex);
						ScreenManager.AddScreen(screen);
					}

					// Capture Keyboard input menu
					EditKeyboardMappingMenu ki =
						pureLocalHost.host as EditKeyboardMappingMenu;
					if (ki != null && 
						!ki.IsReadOnly && selectedItemIndex > -1)
					{
						// The selection is cleared so it cannot fire again, and the caret and item
						// are moved onto the chosen row. The sbyte is at least 0 here, so the byte
						// cast keeps its value.
						pureLocalHost.ResetSelectedItemIndex();
						pureLocalHost.caretIndex = (byte)selectedItemIndex;
						pureLocalHost.itemIndex = (byte)selectedItemIndex;
						var m = new CaptureKeyboardInputModal(this, pureLocalHost, ki,
							(byte)selectedItemIndex, ki.GetButtonTags(selectedItemIndex));

						var dgm = new DrawableGameMenu()
						{
							host = m,
							caretIndex = (byte)selectedItemIndex,
							itemIndex = (byte)selectedItemIndex,
							playerIndex = pureLocalHost.playerIndex
						};

						var screen = new ModalScreen(
							uiContext,
							game,
							localContext,
							dgm
						);

						screen.Show(dgm, playerIndex: pureLocalHost.playerIndex);
						ScreenManager.AddScreen(screen); 
					}
				}
			}

			// On the title screen the localHost host is always the one checked, even while a
			// submenu is open.
			var gameMenuHost = fromTitleScreen ? localHost.host :
				pureLocalHost != null ? pureLocalHost.host :
				gameMenu != null ? gameMenu.host :
				localHost.host;
			string ghType = gameMenuHost.GetType().FullName;

			var optionsMenu = gameMenuHost as OptionsMenu;

            // Opens submenus only when the options list is the host, was the host on the last call
            // too, and no submenu is already open.
            if (optionsMenu != null &&
                lastHost == ghType && pureLocalHost == null)
            {
                // Launch the relevant menus

				// Set the settings menu (fill in any existing choices)
                if (selectedItemIndex == 0)
				{
					bool oldIsFullScreen, watching;
					bool displayDamage, vsync;
					sbyte oldRetrosity;
					ushort screenWidth, screenHeight;

					// The current settings are read so the graphics menu starts from the values in
					// use.
					localContext.TryGetLocalSettings(out LocalSettings oldSettings);
					oldIsFullScreen = oldSettings.isFullScreen;
					oldRetrosity = oldSettings.retrosity;
					displayDamage = oldSettings.displayDamage;
					vsync = oldSettings.vsync;
					screenWidth = oldSettings.screenWidth;
					screenHeight = oldSettings.screenHeight;

					var h = LazyGetPureLocalHost();

					// Clearing the player index lets any player drive the submenu, and it also
					// changes which input counts toward activityWindow.
					localHost.playerIndex = -1;
					h.host = new GraphicsSettingsMenu(h, optionsMenu, 
						new GamePostProcessProvider(game), oldIsFullScreen, 
						oldRetrosity, displayDamage, vsync, screenWidth, screenHeight);
				}

                // Set audio settings menu
                if (selectedItemIndex == 1)
				{
					var h = LazyGetPureLocalHost();

					localHost.playerIndex = -1;
					h.host = new AudioSettingsMenu(h, optionsMenu);
				}
                
				// Set the local gameplay settings menu
                if (fromTitleScreen && selectedItemIndex == 2)
				{
					localContext.TryGetLocalSettings(out LocalSettings oldSettings);
					Language oldLanguage = oldSettings.language;
					TypingSpeed oldTypingSpeed = oldSettings.typeSpeed;
					bool ff = oldSettings.friendlyFire;

					var h = LazyGetPureLocalHost();

					localHost.playerIndex = -1;
					h.host = new LocalGameplaySettingsMenu(h, optionsMenu,
						oldLanguage, oldTypingSpeed, ff);
				}

				// Set the gamepad profiles menu
                if (selectedItemIndex == 3)
				{
					localContext.TryGetLocalSettings(out LocalSettings local);
					int[] indices = local.inputBindings.GamePadProfileIndices;
					int kbIndex = local.inputBindings.KeyboardProfileIndex;
					var gpProfiles = local.inputBindings.GamePadProfiles;
					var kbProfiles = local.inputBindings.KeyboardProfiles;
					bool rumble = local.rumble;

					var h = LazyGetPureLocalHost();

					localHost.playerIndex = -1;
					h.host = new InputProfilesMenu(h, optionsMenu, localContext.Definitions, indices,
						kbIndex, gpProfiles, kbProfiles, rumble);
				}

				// Back to main menu...
                PlayerIndex transitionPlayer;
				// Row 4 closes the screen on select; cancel or start close it from any row.
				if (currentInput.IsMenuSelect(lastInput, null, out transitionPlayer) && selectedItemIndex == 4)
				{
					DismissScreen(transitionPlayer);
				}
				if (currentInput.IsMenuCancel(lastInput, null, out transitionPlayer) ||
				   currentInput.IsPlayerStart(lastInput, null, out transitionPlayer))
				{
					DismissScreen(transitionPlayer);
				}
            }

			// Recorded after the launch check, so a host change is seen one call later.
			lastHost = gameMenuHost.GetType().FullName;

			// Timeout for alex to fidget around for boredom
			if (localHost.playerIndex < 0)
			{
				// If no local player is selected
				if (currentInput.IsMenuDown(lastInput) ||
					currentInput.IsMenuUp(lastInput) ||
					currentInput.IsMenuRight(lastInput) ||
					currentInput.IsMenuLeft(lastInput))
				{
					activityWindow = ActivityWindow;
				}
			}
			else
			{
				var loggedInPlayer = (PlayerIndex)localHost.playerIndex;
                // Activity window
				if (currentInput.IsMenuDown(lastInput, loggedInPlayer) ||
				   currentInput.IsMenuUp(lastInput, loggedInPlayer) ||
				   currentInput.IsMenuRight(lastInput, loggedInPlayer) ||
				   currentInput.IsMenuLeft(lastInput, loggedInPlayer))
				{
					activityWindow = ActivityWindow;
				}
            }
		}
		private DrawableGameMenu LazyGetPureLocalHost()
		{
			// Creates the submenu host on first use and reuses it until the submenu closes.
			return pureLocalHost ?? (pureLocalHost = CreateLocalHost(false));
		}

		protected override void ForceExit(GameMenu gameMenu)
		{
			// Over a pause menu, the first call starts the goodbye animation instead of exiting.
			// UpdateScreen calls back once that animation is done, and with exitCued set the code
			// then goes on to the real exit.
			if (gameMenu != null &&
				gameMenu.host is PauseMenu &&
				!exitCued)
			{
				DismissScreen((PlayerIndex)playerIndex);
				return;
			}
			else if (gameMenu != null &&
				gameMenu.host is SimulationGameplaySettingsMenu)
			{
				// The screen never exits through here while a SimulationGameplaySettingsMenu is
				// the host.
				return;
			}

			if (IsExiting)
				return;

			// The parent is reset and put back on the screen manager before this screen exits, so
			// there is always a screen to return to.
			parent.Reset(gameMenu);
			ScreenManager.AddScreen(this.parent);
			ExitScreen();

			var titleScreen = this.parent as TitleScreen;
			// Tells the title screen to change its insert after options closes.
			if (titleScreen != null)
				titleScreen.ChangeInsert();
		}
	}
}
