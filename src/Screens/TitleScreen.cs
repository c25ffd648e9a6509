/*
 * Plays an intro animation, then a looping idle animation, and only then draws and accepts input
 * for a three-item horizontal menu. The menu opens a save-game, options or lobby screen, and
 * cancel opens a quit modal. titleState advances None, TitleIn, Title, one step per ChangeInsert
 * call, triggered when the animation finishes or, before Title, by any press. The screen hosts its
 * own DrawableGameMenu and answers that menu's count, layout, drawing and selection callbacks.
 */
using System;
using Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using fwd.rollback;
using RCRU.Engine;
using RCRU.Engine.Animations;
using RCRU.Helpers;
using RCRU.Engine.Audio;
using RCRU.Engine.LocalData;
using RCRU.Engine.UI;
using RCRU.Engine.UI.Options;
using RCRU.Screens.Modals;

namespace RCRU.Screens
{
	internal class TitleScreen : LocalScreen, IDrawableGameMenuHost, ISubMenu
	{
		private readonly DrawableGameMenu localGameMenu;
		private TitleState titleState;
		/// <summary>
		/// When its Done flag is set, titleState advances, and its per-frame cues are played as
		/// sounds.
		/// </summary>
		private Pixel3D.Animations.AnimationPlayer background;

		bool ISubMenu.IsActive
		{
			get { return true; }
		}

		public virtual Pixel3D.Position Position
		{
			get { return new Pixel3D.Position(-115, 22, 0); }
		}

		public virtual int Width
		{
			get { return 100; }
		}

		public virtual int Height
		{
			get { return 30; }
		}

		/// <summary>
		/// Passing TitleIn makes LoadContent's ChangeInsert go straight to the idle loop, skipping
		/// the intro.
		/// </summary>
		public TitleScreen(UIContext uiContext, LocalContext localContext, RCRUGame game, TitleState titleState = TitleState.None) : base(uiContext, game)
		{
			this.titleState = titleState;
			localGameMenu = new DrawableGameMenu();
			// Setting the host makes the menu call back into this screen for count, drawing and
			// selection.
			localGameMenu.host = this;
			this.localContext = localContext;
		}

		public override void Reset(GameMenu gameMenu)
		{
			base.Reset(gameMenu);
			this.localGameMenu.Reset();
			this.localGameMenu.playerIndex = -1;
			// Music is requested here and in LoadContent, so it plays whether the screen is loaded
			// or reset.
			uiContext.audioPlayer.PlayMenuMusic(CueName.TitlesMusic, loop: true);
		}

		public override void LoadContent()
		{
			base.LoadContent();
			uiContext.audioPlayer.PlayMenuMusic(CueName.TitlesMusic, loop: true);
			ChangeInsert();
		}

		/// <summary>
		/// Advances one step. At Title nothing happens, so repeated Done ticks of the idle
		/// animation leave the state unchanged.
		/// </summary>
		public void ChangeInsert()
		{
			switch (titleState)
			{
				case TitleState.None:
					SetToTitleIn();
					break;
				case TitleState.TitleIn:
					SetToTitleTransitioned();
					break;
				case TitleState.Title:
					// do nothing, we're at the end
					break;
			}
		}

		public void SetToTitleIn()
		{
			// Sounds are rolled off only when the player is a LocalAudioPlayer; other players skip
			// this.
			var soundManager = uiContext.audioPlayer as LocalAudioPlayer;
			if (soundManager != null)
			{
				SoundEffectManager.RollOffCurrentSounds();
			}
			background.SetWithoutRestart(uiContext.definitions.titleIn.DefaultAnimation);
			titleState = TitleState.TitleIn;
		}

		public void SetToTitleTransitioned()
		{
			var soundManager = uiContext.audioPlayer as LocalAudioPlayer;
			if (soundManager != null)
			{
				SoundEffectManager.RollOffCurrentSounds();
				soundManager.PlayCueGlobalLooped(CueName.TitleScreenFireLoop);
			}
			background.SetWithoutRestart(uiContext.definitions.titleIdle.DefaultAnimation);
			titleState = TitleState.Title;
		}

		public void SetToFromLobby()
		{
			// Index 2 is the Lobby item, so both the selection and the caret land on it.
			localGameMenu.itemIndex = 2;
			localGameMenu.caretIndex = 2;
		}

		protected override void UpdateScreen(GameMenu gameMenu)
		{
			// Without an animation, neither the animation nor the menu is updated.
			if (background.animation == null)
			{
				return;
			}
			// The cue is read before Tick, so the current frame's sound plays before the animation
			// advances.
			string s = background.CueThisTick();
			if (!string.IsNullOrWhiteSpace(s))
			{
				uiContext.audioPlayer.PlayCueGlobal(s, null);
			}
			background.Tick();
			if (background.Done)
			{
				ChangeInsert();
			}
			localGameMenu.Update(localContext, uiContext.definitions);
		}

		protected override void DrawScreen(DrawableGameMenu gameMenu)
		{
			if (background.animation != null)
			{
				Draw(background.CurrentFrame, Pixel3D.Position.Zero, false);
			}
			// Before Title, only the animation is drawn.
			if (titleState != TitleState.Title)
			{
				return;
			}
			localGameMenu.Draw(DrawContext, true, true, true);
		}

		public override void HandleInput(GameMenu gameMenu, MultiInputState currentInput, MultiInputState lastInput)
		{
			switch (titleState)
			{
				case TitleState.None:
				case TitleState.TitleIn:
					// A press during the intro skips to the idle loop with the menu. A press in
					// None starts the intro.
					if (currentInput.AnythingWentDown(lastInput))
					{
						uiContext.audioPlayer.PlayCueGlobal(CueName.NavNegativeSound, null);
						ChangeInsert();
					}
					break;
				case TitleState.Title:
					PlayerIndex playerIndex;
					if (!TryExitSubMenuForGroup(localContext, localGameMenu, currentInput, lastInput))
					{
						localGameMenu.HandleInput(localContext, uiContext.definitions, uiContext.audioPlayer, uiContext.loc);
					}
					// This is checked even when the menu handled input, so a cancel always opens
					// the quit modal.
					if (currentInput.IsMenuCancel(lastInput, null, out playerIndex))
					{
						ExitToParentMenu(localContext, uiContext.audioPlayer);
					}
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public void ExitToParentMenu(IReadOnlyContext updateContext, IAudioPlayer audioPlayer)
		{
			// Unlike SelectItemAt, this does not call ExitScreen, so the title screen stays under
			// the modal.
			DrawableGameMenu playerGameMenu = new DrawableGameMenu();
			QuitGameModal quitGameModal = new QuitGameModal(this);
			playerGameMenu.host = quitGameModal;
			ModalScreen exitGameModal = new ModalScreen(uiContext, game, localContext, playerGameMenu);
			exitGameModal.Show(playerGameMenu, -1);
			ScreenManager.AddScreen(exitGameModal, null);
		}

		/// <summary>
		/// Item offsets are 0, 75 and 160 in X. Item 1 at (x, y) draws at x+75 and returns (x+75,
		/// y-15).
		/// </summary>
		public Pixel3D.Position DrawItemAt(int itemIndex, ref Pixel3D.Position itemPosition, Pixel3D.Position offset, CustomDrawContext drawContext, bool blink)
		{
			var position = itemPosition;
			string text;
			switch (itemIndex)
			{
				case 0:
					text = uiContext.loc.GetSingleString(Symbols.Start);
					break;
				case 1:
					text = uiContext.loc.GetSingleString(Symbols.Options);
					position.X += 75;
					break;
				case 2:
					text = uiContext.loc.GetSingleString(Symbols.Lobby);
					position.X += 160;
					break;
				default:
					throw new ArgumentException();
			}
			drawContext.DrawString(drawContext.defaultFont, text, position.ToDisplay, Color.White);
			position.Y -= 15;
			return position;
		}

		/// <summary>
		/// Calls are compiled in only when BETA is defined. Even rows get a stripe at y = -217 + 13
		/// * index, for example -191 for index 2.
		/// </summary>
		[System.Diagnostics.Conditional("BETA")]
		private static void MaybeDrawBetaBanner(int itemIndex, CustomDrawContext drawContext, Pixel3D.Position drawPosition)
		{
			if (itemIndex % 2 == 0)
			{
				drawContext.DrawFilledRectangle(new Vector2(-180f, -217 + itemIndex * 13), new Vector2(360f, 12f), NESColors.MidnightGreen, 0f);
			}
			var bounds = new Rectangle(drawPosition.X, -drawPosition.Y - 195, 180, drawContext.defaultFont.LineSpacing);
			string text = RCRUGame.hackyStaticBetaBit ? "BETA" : "REVIEW COPY";
			drawContext.DrawAlignedString(drawContext.defaultFont, text, bounds, CustomDrawContext.Alignment.Left, NESColors.Flame, false, 1f);
		}

		/// <summary>
		/// This must match the three cases handled in DrawItemAt, SelectItemAt and GetItemHitZone;
		/// any other index throws there.
		/// </summary>
		public int GetCount(Definitions definitions)
		{
			return 3;
		}

		public bool TryGetTitle(CustomDrawContext drawContext, out string title, out Color color)
		{
			title = null;
			color = Color.Transparent;
			return false;
		}

		public void Update(IReadOnlyContext context, Definitions definitions)
		{
		}

		/// <summary>
		/// Each choice adds its screen before exiting this one and reports the selection as
		/// handled.
		/// </summary>
		public bool SelectItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
		{
			switch (itemIndex)
			{
				case 0:
					SaveGameScreen saveGameScreen = new SaveGameScreen(uiContext, game, this, NetworkGameType.Local, true);
					this.ScreenManager.AddScreen(saveGameScreen, null);
					ExitScreen();
					break;
				case 1:
					DrawableGameMenu optionsGameMenu = OptionsScreen.CreateLocalHost(true);
					OptionsScreen optionsScreen = new OptionsScreen(uiContext, game, this, (OptionsMenu)optionsGameMenu.host, -1, localContext, optionsGameMenu);
					this.ScreenManager.AddScreen(optionsScreen, null);
					ExitScreen();
					break;
				case 2:
					LobbyScreen lobbyScreen = new LobbyScreen(uiContext, game, this);
					this.ScreenManager.AddScreen(lobbyScreen, null);
					ExitScreen();
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			return true;
		}

		public bool CancelItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
		{
			return false;
		}

		public Rectangle? GetItemHitZone(Pixel3D.Position start, int itemIndex)
		{
			// For example, items 0, 1 and 2 start at x = -100, -25 and 50, with widths of 35, 42
			// and 38.
			int x = -100 + itemIndex * 75;
			const int textY = 5;
			const int height = 20;
			switch (itemIndex)
			{
				case 0:
					return new Rectangle(x, textY, 35, height);
				case 1:
					return new Rectangle(x, textY, 42, height);
				case 2:
					return new Rectangle(x, textY, 38, height);
				default:
					throw new ArgumentException();
			}
		}

		public void CustomInput(IReadOnlyContext context, IAudioPlayer audioPlayer, ILocalizationProvider loc, PlayerInput input, int playerIndex)
		{
		}

		public bool OnPreviousItem(IReadOnlyContext context, int previousIndex, IAudioPlayer audioPlayer)
		{
			return true;
		}

		public bool OnNextItem(IReadOnlyContext context, int previousIndex, IAudioPlayer audioPlayer)
		{
			return true;
		}

		public bool ShouldDrawCaret(int itemIndex)
		{
			return true;
		}

		public bool HasBackground
		{
			get { return false; }
		}

		public bool IsCircular
		{
			get { return false; }
		}

		public bool UseLeftRightSelection
		{
			get { return false; }
		}

		public bool UseLeftRightNavigation
		{
			// Left and right move between items because left/right selection is off.
			get { return !UseLeftRightSelection; }
		}

		public bool UseDefaultPagingInput
		{
			get { return true; }
		}

		public bool DeferLayout
		{
			get { return false; }
		}

		public int ItemsPerPage
		{
			// Equal to GetCount, so all items fit on one page.
			get { return 3; }
		}

		public TransitionDirection? Transition
		{
			get { return null; }
		}

		public enum TitleState
		{
			None,
			TitleIn,
			Title
		}

		public override bool IsAPureLocalScreen
		{
			get { return true; }
		}
	}
}
