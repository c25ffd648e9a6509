/*
 * Keeps an ordered stack of game screens, where index 0 is the bottom and the last entry is the
 * top, and drives their update, input and drawing each frame. Update walks the stack from the top
 * down, passing focus and cover flags so only the uppermost active non-HUD screen and any HUD
 * screens above it receive input. DrawScreensToRenderTarget renders non-modal screens into one
 * render target, can blend that through a fade effect into a second target, then draws modal
 * screens on top. DrawRootCameraItems adds the backdrop, mouse cursor and a debug screen list.
 * LoadContent sets the flag that makes AddScreen and RemoveScreen load and unload content right
 * away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using RCRU.Engine;
using Pixel3D;
using Pixel3D.Animations;
using Common;
using RCRU.Engine.Levels;
using RCRU.Screens.Modals;
using static Common.GlobalInput;
using RCRU.Engine.UI;
using RCRU.Engine.LocalData;
using RCRU.Engine.Audio;
using fwd.rollback;

namespace RCRU.Screens
{
	public class ScreenManager
	{
		private readonly UIContext context;
		private readonly Definitions definitions;
		private readonly LocalSettings localSettings;

		public CustomDrawContext drawContext;
		SpriteBatch spriteBatch;

		Microsoft.Xna.Framework.Graphics.Effect shadowMaskEffect;

		/// <summary>
		/// The bottom screen is at index 0 and the topmost is last; the draw passes run in list
		/// order, so later screens paint over earlier ones.
		/// </summary>
		readonly List<GameScreen> screens = new List<GameScreen>();
		/// <summary>
		/// Working copy for Update; RemoveScreen also removes from it so a screen removed
		/// mid-update is not updated later in the same frame.
		/// </summary>
		readonly List<GameScreen> screensToUpdate = new List<GameScreen>();

		private readonly DialogueDrawer dialogueDrawer;
		private readonly LocalContext dialogueUpdateContext;

		public readonly RCRUGame game;

		bool drawScreenList;

		/// <summary>
		/// Set by LoadContent; until then AddScreen and RemoveScreen skip content loading, and
		/// LoadContent loads any screens already in the list.
		/// </summary>
		bool isContentLoaded;

		/// <summary>
		/// lastInput is only assigned at the end of Update, so during HandleInput it still holds
		/// the previous frame's state for comparison with currentInput.
		/// </summary>
		public static MultiInputState lastInput, currentInput;

		public int Count { get { return screens.Count; } }

		/// <summary>
		/// Tests for IAmModal, while DismissModal and the draw passes test IAmAModalScreen, so the
		/// screens counted here and the ones drawn as modals need not be the same set.
		/// </summary>
		public bool HasModal
		{
			get
			{
				foreach (GameScreen screen in screens)
				{
					if (screen is IAmModal) return true;
				}
				return false;
			}
		}

		public void DismissModal()
		{
			// Walks from the top down; going backwards keeps the remaining indices valid if
			// Dismiss removes its screen from the list.
			for (int i = screens.Count - 1; i >= 0; i--)
			{
				if (screens[i] is IAmAModalScreen)
				{
					((IAmAModalScreen)screens[i]).Dismiss();
				}
			}
		}

		public SpriteBatch SpriteBatch { get { return spriteBatch; } }

		public static bool mouseEnabled = true;
		AnimationPlayer backdrop;
		Animation cursor, cursorClick;
		Position mousePosition;
		AnimationPlayer mousePlayer;

		public int frameCounter;
		/// <summary>
		/// Frame number of the last mouse move or left press; DrawMouseCursor hides the cursor once
		/// more than 120 frames pass without one.
		/// </summary>
		public int lastMouseInput;

		public ScreenManager(RCRUGame game, UIContext context, Definitions definitions, LocalSettings localSettings)
		{
			this.game = game;
			this.context = context;
			this.definitions = definitions;
			this.localSettings = localSettings;

			this.dialogueUpdateContext = new LocalContext(localSettings, game.gameStateManager, null, new InstanceNetworkDetector(game));
			this.dialogueDrawer = new DialogueDrawer();
		}

		public void LoadContent(FadeEffect fadeEffect, SpriteFont defaultFont, SpriteFont thinFontJP, AchievementStore achievementStore)
		{
			isContentLoaded = true;

			ContentManager content = game.Content;

			spriteBatch = new SpriteBatch(game.GraphicsDevice);

			shadowMaskEffect = content.Load<Microsoft.Xna.Framework.Graphics.Effect>("ShadowMaskEffect");

			Texture2D whiteTexture = new Texture2D(game.GraphicsDevice, 1, 1, false, SurfaceFormat.Color);
			whiteTexture.SetData<Color>(new Color[] { Color.White });
			this.drawContext = new CustomDrawContext(definitions, localSettings, achievementStore, spriteBatch, null, shadowMaskEffect, fadeEffect, content.Load<Microsoft.Xna.Framework.Graphics.Effect>("Doctor"), defaultFont, thinFontJP, whiteTexture);

			// Cursor animations are looked up by tag set; UpdateMouse swaps between these two by
			// reference.
			cursor = context.definitions.hud[new TagSet(new string[] { "cursor" })];
			cursorClick = context.definitions.hud[new TagSet(new string[] { "cursor", "click" })];
			mousePlayer = new AnimationPlayer(cursor);

			backdrop = new AnimationPlayer(context.definitions.hud[new TagSet(new string[] { "tv", "transparent" })]);

			foreach (GameScreen screen in screens)
			{
				screen.LoadContent();
			}
		}

		public void UnloadContent()
		{
			foreach (GameScreen screen in screens)
			{
				screen.UnloadContent();
			}
		}

		public void Update(GameMenu gameMenu, GameTime gameTime, Camera rootCamera)
		{
			GlobalInput.DevKey.Toggle(DevModes.Display, Keys.S, Modifiers.Alt, "Draw screen list", ref this.drawScreenList);

			frameCounter++;

			backdrop.Tick();
			if (mouseEnabled)
			{
				UpdateMouse(rootCamera);
			}

			// Read after the mouse update; this state feeds both the TV menu dialogue and every
			// screen's HandleInput this frame.
			currentInput = InputMapping.GetMultiInputState(context.localSettings, false);

			RCRUGameState gameState = game.gameStateManager.GameState;
			// TV menu dialogue is updated here even when the screen list is empty, matching the
			// draw pass that renders it without any screen.
			if (gameState.currentLevelBehaviour != null && gameState.currentLevelBehaviour.IsTvMenu)
			{
				dialogueUpdateContext.FillLocalUpdateContext(gameState, currentInput, lastInput, true);
				dialogueDrawer.Update(gameState.typeSpeed, context.audioPlayer, true, gameState.dialogue, game.definitions, context.localSettings.language);
			}

			// Make a copy of the master screen list, to avoid confusion if
			// the process of updating one screen adds or removes others.
			screensToUpdate.Clear();

			// Copying stops just after the first screen that is exiting but not yet Hidden, so
			// screens above it are skipped this frame; for [A, B exiting, C] only A and B are
			// updated.
			foreach (GameScreen screen in screens)
			{
				screensToUpdate.Add(screen);

				if (screen.IsExiting && screen.ScreenTransition != ScreenTransition.Hidden)
				{
					break;
				}
			}

			// Loop as long as there are screens waiting to be updated.
			bool otherScreenHasFocus = !game.IsActive;
			bool coveredByOtherScreen = false;
			while (screensToUpdate.Count > 0)
			{
				// Pop the topmost screen off the waiting list.
				GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];

				screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

				// Update the screen.
				screen.Update(gameMenu, gameTime, otherScreenHasFocus, coveredByOtherScreen);

				// Only screens transitioning on or active change the flags; for [Game, HUD] both
				// handle input because a HUD never takes focus, while for [Game, Pause] only Pause
				// does, and any non-popup marks everything below as covered.
				if (screen.ScreenTransition == ScreenTransition.TransitionOn || screen.ScreenTransition == ScreenTransition.Active)
				{
					if (!otherScreenHasFocus)
					{
						if (!screen.IsExiting)
							screen.HandleInput(gameMenu, currentInput, lastInput);

						if (!screen.IsHUD)
							otherScreenHasFocus = true;
					}

					if (!screen.IsPopup)
						coveredByOtherScreen = true;
				}
			}

			lastInput = currentInput;
		}



		/// <summary>
		/// Returns the target holding the finished screen image, either renderTargetOne or the
		/// faded renderTargetTwo, or null when nothing was drawn or the menu camera viewport is
		/// invalid.
		/// </summary>
		public RenderTarget2D DrawScreensToRenderTarget(DrawableGameMenu gameMenu, Camera menuCamera, RenderTarget2D renderTargetOne, RenderTarget2D renderTargetTwo)
		{
			RenderTarget2D screenRt = renderTargetOne;

			// When the screens are done we draw them to the render target
			{
				RCRU.Engine.Levels.LevelBehaviour curLvlBh = game.gameStateManager.GameState.currentLevelBehaviour;
				bool tvMenu = ((curLvlBh != null) && curLvlBh.IsTvMenu);

				if (screens.Count == 0 && !tvMenu)
					return null;

				bool hasScreenToDraw = false;

				// Ends as the fade level of the last visible LocalScreen drawn, since each draw
				// overwrites it; non-LocalScreens set it back to 0, a TV menu forces 0, and any
				// modal raises it to at least 1.
				int fadeLevel = 0;

				// Draw the menu screens
				if (menuCamera.IsViewportValid)
				{
					drawContext.GraphicsDevice.SetRenderTarget(renderTargetOne);
					drawContext.GraphicsDevice.Clear(Color.Transparent);

					drawContext.GraphicsDevice.Viewport = menuCamera.Viewport;

					bool isMenuScreen;

					foreach (GameScreen screen in screens)
					{
						// Modal screens are skipped here and drawn in the later pass, so they land
						// on top of the faded image instead of being faded.
						if (screen.ScreenTransition != ScreenTransition.Hidden && !(screen is IAmAModalScreen))
						{
							// Menu-style screens draw with the camera target at zero, other
							// screens one unit up in Y; the target is reset to zero after each
							// draw so the next screen starts from the same state.
							isMenuScreen = (screen is OptionsScreen
								|| screen is LobbyScreen
								|| screen is NameEntryScreen
								|| screen is LicensorScreen
								|| screen is WarningScreen
								|| screen is ControllerScreen
								|| screen is SaveGameScreen
								|| screen is PauseScreen
								|| screen is ArenaSelectScreen
								)
								;

							CharacterSelectScreen charSelScreen = screen as CharacterSelectScreen;
							if(charSelScreen != null)
							{
								if(charSelScreen.GameType == GameType.Arena)
								{
									isMenuScreen = true;
								}
							}

							if (isMenuScreen)
							{
								menuCamera.WorldTarget = Position.Zero;
							}
							else
							{
								menuCamera.WorldTarget = new Position(0, 1, 0);
							}

							hasScreenToDraw = true;
							screen.Draw(gameMenu, menuCamera);

							menuCamera.WorldTarget = Position.Zero;


							LocalScreen ls = screen as LocalScreen;
							fadeLevel = (ls != null) ? (ls.fadeLevel) : 0;

							// Stops at the same exiting, still visible screen where the update
							// copy stops, so screens above it are neither updated nor drawn.
							if (screen.IsExiting && screen.ScreenTransition != ScreenTransition.Hidden)
							{
								break;
							}
						}
					}

					// The TV menu and its dialogue are drawn after the screens and in their own
					// Begin/End batch, at a fixed dialogue position.
					if (tvMenu)
					{
						hasScreenToDraw = true;
						drawContext.Begin(menuCamera, null);
						curLvlBh.DrawTvMenu(drawContext);
						this.dialogueDrawer.Draw(drawContext, menuCamera, new Position(-175, 27, 0), this.localSettings.language);
						drawContext.End();

						fadeLevel = 0;
					}

					if (HasModal)
					{
						fadeLevel = Math.Max(fadeLevel, 1);
					}

					if (fadeLevel > 0)
					{
						// With nothing drawn the fade is skipped, and any modals then draw
						// straight into renderTargetOne.
						if (hasScreenToDraw)
						{
							screenRt = renderTargetTwo;
							drawContext.GraphicsDevice.SetRenderTarget(renderTargetTwo);
							drawContext.GraphicsDevice.Clear(Color.Transparent);

							// Copies renderTargetOne through the fade effect into renderTargetTwo,
							// which becomes the returned target, and the modal pass then draws
							// into renderTargetTwo.
							game.fadeEffect.SetupForFadeLevel(fadeLevel);
							drawContext.SpriteBatch.Begin(SpriteSortMode.Immediate,
								null,
								SamplerState.PointClamp,
								null,
								null,
								effect: game.fadeEffect.effect);

							drawContext.SpriteBatch.Draw(renderTargetOne, Vector2.Zero, Color.White);

							drawContext.SpriteBatch.End();

							// Switching render targets resets the viewport in XNA, so the menu
							// camera viewport is applied again before the modals draw.
							drawContext.GraphicsDevice.Viewport = menuCamera.Viewport;
						}
					}

					// And then draw the modals
					foreach (GameScreen screen in screens)
					{
						if (screen.ScreenTransition != ScreenTransition.Hidden && screen is IAmAModalScreen)
						{
							hasScreenToDraw = true;
							screen.Draw(gameMenu, menuCamera);
						}
					}
				}

				if (!hasScreenToDraw)
					return null;
			}

			return screenRt;
		}

		public void DrawRootCameraItems(DrawableGameMenu gameMenu, Camera rootCamera)
		{
			// Draw all the gameplay screens
			if (rootCamera.IsViewportValid)
			{
				RCRU.Engine.Levels.LevelBehaviour curLvlBh = game.gameStateManager.GameState.currentLevelBehaviour;
				drawContext.GraphicsDevice.Viewport = rootCamera.Viewport;
				drawContext.Begin(rootCamera);

				// Counts non-HUD screens; the backdrop below is only drawn for a TV menu or when
				// at least one such screen exists.
				int screenCount = screens.Count;
				for (int i = 0; i < screens.Count; i++)
				{
					if (screens[i] is HUD)
					{
						screenCount--;
					}
				}

				bool tvMenu = ((curLvlBh != null) && curLvlBh.IsTvMenu);

				// Backdrop
				Vector2 backSize = new Vector2(464, 512);
				Rectangle nc = ScreenManager.CreateNativeCenterRectangle(rootCamera.ContentSize);
				// Places the 464x512 backdrop up and left of the native rectangle; with content
				// size 640x360 and content target (0,0) the rectangle starts at (140,68), giving
				// an offset of (-324,-444).
				Vector2 backOffsetFromScreen = new Vector2(nc.X - rootCamera.ContentTargetInPixels.X, nc.Y - rootCamera.ContentTargetInPixels.Y) - backSize;
				Sprite backgroundTexture;
				if (backdrop.CurrentFrame.layers[0].spriteRef.ResolveBestEffort(out backgroundTexture))
				{
					if (tvMenu || screenCount > 0)
					{
						drawContext.SpriteBatch.Draw(backgroundTexture.texture, backOffsetFromScreen, backgroundTexture.sourceRectangle, Color.White);
					}
				}

				if (mouseEnabled)
				{
					DrawMouseCursor();
				}

				if (drawScreenList)
				{
					Vector2 screenListPos = new Vector2(rootCamera.DisplayBounds.Left + 3, rootCamera.DisplayBounds.Top);

					// Each screen's ToString goes on its own line; four black copies shifted by
					// one pixel give an outline behind the white text.
					string text = string.Join("\n", this.screens);
					drawContext.SpriteBatch.DrawString(context.defaultFont, text, screenListPos + new Vector2(1, 0), Color.Black);
					drawContext.SpriteBatch.DrawString(context.defaultFont, text, screenListPos + new Vector2(-1, 0), Color.Black);
					drawContext.SpriteBatch.DrawString(context.defaultFont, text, screenListPos + new Vector2(0, 1), Color.Black);
					drawContext.SpriteBatch.DrawString(context.defaultFont, text, screenListPos + new Vector2(0, -1), Color.Black);
					drawContext.SpriteBatch.DrawString(context.defaultFont, text, screenListPos + Vector2.Zero, Color.White);
				}

				drawContext.End();
			}
		}

		/// <summary>
		/// Resets IsExiting so a screen that exited earlier can be pushed again; the new screen
		/// goes on top of the stack.
		/// </summary>
		public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer = null)
		{
			screen.ControllingPlayer = controllingPlayer;
			screen.ScreenManager = this;
			screen.IsExiting = false;

			// If we have a graphics device, tell the screen to load content.
			if (isContentLoaded)
			{
				screen.LoadContent();
			}

			screens.Add(screen);
		}

		/// <summary>
		/// Content is unloaded before OnRemoved runs and before the screen leaves either list.
		/// </summary>
		public void RemoveScreen(GameScreen screen)
		{
			// If we have a graphics device, tell the screen to unload content.
			if (isContentLoaded)
			{
				screen.UnloadContent();
			}

			screen.OnRemoved();
			screens.Remove(screen);
			screensToUpdate.Remove(screen);

			// Once the last screen is gone the menu music is set to null.
			if (this.screens.Count == 0)
			{
				MusicManager.SetMenuMusic(null, true, false);
			}
		}

		/// <summary>
		/// Expensive. Use for level/state changes.
		/// </summary>
		public void RemoveAllScreens()
		{
			if (isContentLoaded)
			{
				foreach (GameScreen screen in screens)
				{
					screen.UnloadContent();
				}
			}

			foreach(GameScreen screen in screens)
			{
				screen.OnRemoved();
			}

			screens.Clear();
			screensToUpdate.Clear();
		}

		public bool HasScreen<T>() where T : GameScreen
		{
			return HasScreen(typeof(T));
		}

		/// <summary>
		/// Compares the exact runtime type, so a subclass of type does not match.
		/// </summary>
		public bool HasScreen(Type type)
		{
			foreach (GameScreen screen in screens)
			{
				if (screen.GetType() == type)
				{
					return true;
				}
			}

			return false;
		}

		public static Rectangle CreateNativeCenterRectangle(Point size)
		{
			const int width = 360;
			const int height = 224;

			// Integer division centres a 360x224 rectangle; for size 640x360 this gives (140, 68,
			// 360, 224).
			return new Rectangle(size.X / 2 - width / 2, size.Y / 2 - height / 2, width, height);
		}

		private void UpdateMouse(Camera rootCamera)
		{
			// The screen position is turned into world space, then nudged 4 right and 3 down in Y
			// before comparing, so any change counts as mouse input.
			Point inScreen = rootCamera.ScreenToWorldZero(GlobalInput.Input.MousePosition);
			Position mousePos = inScreen.AsPosition();
			mousePos.X += 4;
			mousePos.Y -= 3;

			if (mousePos != mousePosition)
			{
				mousePosition = mousePos;
				lastMouseInput = frameCounter;
			}

			// Holding the left button shows the click animation and counts as input every frame it
			// is held.
			if (GlobalInput.Input.IsLeftMouseDown)
			{
				mousePlayer.SetWithoutRestart(cursorClick);
				lastMouseInput = frameCounter;
			}
			else if (!ReferenceEquals(mousePlayer.animation, cursor))
				mousePlayer.SetWithoutRestart(cursor);

			mousePlayer.Tick();
		}

		private void DrawMouseCursor()
		{
			if (this.mousePlayer.animation == null)
				return;

			// For example, with the last input at frame 100 the cursor is still drawn at frame 220
			// and hidden from frame 221.
			if (frameCounter > lastMouseInput + 120)
				return;

			Sprite cursorSprite;
			if (mousePlayer.CurrentFrame.layers[0].spriteRef.ResolveBestEffort(out cursorSprite))
			{
				drawContext.DrawWorld(cursorSprite, mousePosition, Color.White, false);
			}
		}

		/// <summary>
		/// Searches from the bottom of the stack and returns the first LocalScreen flagged as pure
		/// local, or null.
		/// </summary>
		public LocalScreen GetPureLocalScreen()
		{
			foreach (GameScreen screen in screens)
			{
				LocalScreen ls = screen as LocalScreen;
				if(ls != null && ls.IsAPureLocalScreen)
				{
					return ls;
				}
			}
			return null;
		}

		public bool HasPureLocalScreen() { return GetPureLocalScreen() != null; }
	}
}
