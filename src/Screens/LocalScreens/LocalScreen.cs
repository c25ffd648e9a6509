using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Pixel3D.Animations;
using RCRU.Engine;
using RCRU.Engine.LocalData;
using RCRU.Engine.UI;
using fwd.rollback;
using RCRU.Helpers;
using Pixel3D;
using Common;

namespace RCRU.Screens
{
	/// <summary>
	/// This class:
	/// Interacts with a local context.
	/// May own its own local context.
	/// May adapt the game's core contexts to feed into other screens.
	/// May manage persistant dialogue.
	/// May witness persistant dialogue changes affecting itself.
	/// Has its own drawing scheme that only targets player 1's display area.
	/// 
	/// It doesn't update levels or objects normally, and therefore can't be rolled back.
	/// Its main purpose is to manage menus and confirmation prompts.
	/// </summary>
	public abstract class LocalScreen : GameScreen
	{
		/// <summary>
		/// Fade levels run from 0 to this value; construction and Reset start at the maximum.
		/// </summary>
		private const int MaxFadeLevel = 5;
		public static readonly XorShift Random = new XorShift();
		public static readonly Color AlternateLine = NESColors.DarkCyan;

		public readonly DialogueManager dialogueManager = new DialogueManager();

		protected internal readonly RCRUGame game;
		public LocalContext localContext;

		protected AnimationPlayer spinner;

		public readonly UIContext uiContext;

		/// <summary>
		/// The one place this screen keeps its animations.
		/// </summary>
		public readonly AnimationPlayer caret, delete;
		protected bool blinkEnabled, on;
		protected TimeSpan blinkOnFor, blinkOffFor, elapsed;
		protected float blink;

		protected readonly DialogueDrawer dialogueDrawer;

		protected AnimationPlayer blankScreen;

		public int fadeLevel;
		private TimeSpan fadeTimer;

		protected LocalScreen(UIContext uiContext, RCRUGame game)
		{
			this.uiContext = uiContext;
			this.game = game;

			blinkOnFor = TimeSpan.FromSeconds(0.55f);
			blinkOffFor = TimeSpan.FromSeconds(0.15f);

			caret = new AnimationPlayer(uiContext.definitions.hud[new TagSet(Symbols.Caret)]);
			delete = new AnimationPlayer(uiContext.definitions.hud[new TagSet(Symbols.Delete)]);
			blankScreen = new AnimationPlayer(uiContext.definitions.hud[new TagSet("blank", "screen")]);
			spinner = new AnimationPlayer(uiContext.definitions.hud[new TagSet(Symbols.Spinner)]);

			dialogueDrawer = new DialogueDrawer();

			// 1/π seconds, about 0.318 s, used for both directions.
			TransitionOnTime = TimeSpan.FromSeconds(1.0 / Math.PI);
			TransitionOffTime = TransitionOnTime;

			fadeLevel = MaxFadeLevel;
		}

		public override void Reset(GameMenu gameMenu)
		{
			base.Reset(gameMenu);

			TransitionOnTime = TimeSpan.FromSeconds(1.0 / Math.PI);
			TransitionOffTime = TransitionOnTime;

			fadeLevel = MaxFadeLevel;
		}

		public override void LoadContent()
		{
			localContext = new LocalContext(
				game.localSettings,
				game.gameStateManager,
				game.achievementTracker,
				new InstanceNetworkDetector(game)
			);

			// Filled once here so the context holds valid input before the first Update.
			localContext.FillLocalUpdateContext(
				game.gameStateManager.GameState,
				ScreenManager.currentInput,
				ScreenManager.lastInput,
				repeatInput: true
			);
		}

		public override void Update(GameMenu gameMenu, GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameMenu, gameTime, otherScreenHasFocus, coveredByOtherScreen);

			// Refilled every frame so menus see this frame's input against last frame's.
			localContext.FillLocalUpdateContext(
				game.gameStateManager.GameState,
				ScreenManager.currentInput,
				ScreenManager.lastInput,
				repeatInput: true
			);

			if (blinkEnabled)
			{
				BlinkTick(gameTime);
			}

			// Screen logic runs before dialogue, so dialogue sees whatever the screen changed this
			// frame.
			UpdateScreen(gameMenu);
			UpdateDialogue();
		}

		/// <summary>
		/// This method allows hosts to
		/// use their own diagloue logic if they want.
		/// </summary>
		protected virtual void UpdateDialogue()
		{
			var state = game.gameStateManager.GameState;

			dialogueManager.Tick(state, uiContext.localSettings.typeSpeed);

			dialogueDrawer.Update(
				(byte)uiContext.localSettings.typeSpeed,
				uiContext.audioPlayer,
				true,
				dialogueManager,
				uiContext.definitions,
				uiContext.localSettings.language
			);
		}

		/// <summary>
		/// This method allows hosts to
		/// try using their own diagloue logic if they want.
		/// </summary>
		protected virtual void DrawDialogue()
		{
			dialogueDrawer.Draw(DrawContext, DrawContext.Camera, new Position(-175, 27, 0), localContext.LocalSettings.language);
		}

		/// <summary>
		/// Override this instead of Update within LocalScreen.
		/// </summary>
		protected virtual void UpdateScreen(GameMenu gameMenu)
		{
			if (localContext.saving)
			{
				spinner.Tick();
			}
		}

		/// <summary>
		/// Override this instead of Draw within LocalScreen.
		/// </summary>
		protected virtual void DrawScreen(DrawableGameMenu gameMenu)
		{
			if (localContext.saving)
			{
				var top = -DrawContext.Camera.BottomBarDisplayBounds.Y;
				// The spinner sits 24 pixels (28 - 4) above the top of the bottom bar.
				const int spinnerPad = 28 - 4;
				var y = top - spinnerPad;
				const int x = 145;
				spinner.CurrentFrame.Draw(
					DrawContext,
					new Position(x, y, 0),
					false
				);
			}
		}

		public override void Draw(DrawableGameMenu gameMenu, Camera camera)
		{
			// Screen and dialogue share one Begin/End pair, and dialogue is drawn over the screen.
			DrawContext.Begin(camera);
			DrawScreen(gameMenu);
			DrawDialogue();
			DrawContext.End();
		}

		public override void HandleInput(GameMenu gameMenu, MultiInputState currentInput, MultiInputState lastInput)
		{
		}

		/// <summary>
		/// An ordinary DrawableGameMenu going through the main game really
		/// only goes back to the previous menu when the top player presses start.
		/// It doesn't exit the group of submenus altogether unless
		/// keyboard players use the "cancel" key.
		///  
		/// This method restores the ability of a non-top player
		/// to say "NOPE" and kick himself out of the submenu and the group.
		/// Together with the cancel method, it should grant all players
		/// the ability to exit the menu context altogether.
		/// 
		/// Return true to skip screen input handling for the rest of the frame.
		/// </summary>
		/// <returns><c>true</c>, if exit to parent menu for group is tryed, was successful, <c>false</c> otherwise.</returns>
		/// <param name="context">readonly Local context.</param>
		/// <param name="pureLocalMenu">
		/// In local screens that provision their own host for a
		/// non-level-driving menu, pass that menu back in
		/// so that this method can determine if it's a submenu.
		/// </param>
		/// <param name="currentInput">Current input.</param>
		/// <param name="lastInput">Last input.</param>
		public bool TryExitSubMenuForGroup(IReadOnlyContext context, DrawableGameMenu pureLocalMenu, MultiInputState currentInput, MultiInputState lastInput)
		{
			// Only screens that declare themselves pure local take part in this group exit.
			if (!IsAPureLocalScreen)
				return false;

			bool exited = false;
			var gameState = this.game.gameStateManager.GameState;
			PlayerIndex startingPlayer;
			// Every pause menu whose controlling player pressed start may step the supplied menu
			// back to its parent.
			foreach (var menu in gameState.pauseMenus)
			{
				var player = menu.playerInControl;

				if (currentInput.IsPlayerStart(lastInput, (PlayerIndex)player.playerIndex, out startingPlayer))
				{
					var host = pureLocalMenu?.host as ISubMenu;

					if (host != null && host.IsActive)
					{
						host.ExitToParentMenu(context, uiContext.audioPlayer);
						exited = true;
					}
				}
			}

			if (!exited)
			{
				// Fallback: start on any of the four pad slots, including players with no pause
				// menu, can also step back.
				if (currentInput.IsPlayerStart(lastInput, PlayerIndex.One, out startingPlayer)
				|| currentInput.IsPlayerStart(lastInput, PlayerIndex.Two, out startingPlayer)
				|| currentInput.IsPlayerStart(lastInput, PlayerIndex.Three, out startingPlayer)
				|| currentInput.IsPlayerStart(lastInput, PlayerIndex.Four, out startingPlayer))
				{
					//Keyboard input and naive players can also exit.

					if (pureLocalMenu == null)
						return false;

					//A naive non-top player
					//can step back one level into a submenu or
					//exit a group of submenus he's the leaf of.

					var host = pureLocalMenu.host as ISubMenu;

					if (host != null && host.IsActive)
					{
						host.ExitToParentMenu(context, uiContext.audioPlayer);
						exited = true;
					}
				}
			}

			return exited;
		}

		/// <summary>
		/// Blink alternates 0.55 s on and 0.15 s off. Both checks run in one call, but elapsed
		/// resets on each switch, so a second switch in the same tick needs a zero-length phase.
		/// </summary>
		private void BlinkTick(GameTime gameTime)
		{
			elapsed += gameTime.ElapsedGameTime;

			if (on && elapsed >= blinkOnFor)
			{
				elapsed = TimeSpan.Zero;
				blink = 0;
				on = false;
			}

			if (!on && elapsed >= blinkOffFor)
			{
				elapsed = TimeSpan.Zero;
				blink = 1;
				on = true;
			}
		}

		/// <summary>
		/// Draws a frame at a position.
		/// </summary>
		/// <param name="frame"></param>
		/// <param name="position"></param>
		/// <param name="flipX"></param>
		protected void Draw(AnimationFrame frame, Position position, bool flipX = false)
		{
			Draw(frame, position, Color.White, flipX);
		}

		/// <summary>
		/// Draws a frame at a position with a stylistic color.
		/// </summary>
		/// <param name="frame"></param>
		/// <param name="position"></param>
		/// <param name="color"></param>
		/// <param name="flipX"></param>
		protected void Draw(AnimationFrame frame, Position position, Color color, bool flipX = false)
		{
			frame.Draw(DrawContext, position, flipX, color);
		}

		/// <summary>
		/// Draws a string of text at a position.
		/// </summary>
		/// <param name="font"></param>
		/// <param name="text"></param>
		/// <param name="position"></param>
		protected void DrawText(SpriteFont font, string text, Position position)
		{
			DrawText(font, text, position, Color.White);
		}

		/// <summary>
		/// Draws a string of text at a position with a stylistic color.
		/// </summary>
		/// <param name="font"></param>
		/// <param name="text"></param>
		/// <param name="position"></param>
		/// <param name="color"></param>
		protected void DrawText(SpriteFont font, string text, Position position, Color color)
		{
			DrawContext.DrawString(font, text, position.ToDisplay, color);
		}

		protected void DrawDisplayText(SpriteFont font, string text, Point position, Color color)
		{
			DrawContext.DrawString(font, text, position.AsVector2(), color);
		}

		/// <summary>
		/// Returns true while the fade is still in progress. Direction 1 steps fadeLevel from
		/// MaxFadeLevel down to 0, and direction -1 steps it from 0 up to MaxFadeLevel.
		/// </summary>
		public override bool UpdateTransition(GameTime gameTime, TimeSpan totalDuration, int direction)
		{
			//It's mevely announcing the transition is in progress, that's all.

			if (totalDuration == TimeSpan.Zero)
			{
				return false;
			}

			// The target level has already been reached, so the transition ends at once.
			if (direction == -1 && fadeLevel == MaxFadeLevel)
			{
				return false;
			}

			if (direction == 1 && fadeLevel == 0)
			{
				return false;
			}

			// Seconds per fade step. With 0.318 s this is about 0.080 s. Because rounds below adds
			// 1, the first tick already moves one step.
			double ratio = (totalDuration.TotalSeconds) / (MaxFadeLevel - 1);

			fadeTimer += gameTime.ElapsedGameTime;

			// Example with direction 1: after 0.16 s, rounds = round(0.16 / 0.080) + 1 = 3, so
			// fadeLevel = 5 - 3 = 2.
			int rounds = (int)Math.Round(fadeTimer.TotalSeconds / ratio) + 1;

			int start = direction == 1 ? MaxFadeLevel : 0;
			fadeLevel = start - rounds * direction;

			if (direction == 1)
			{
				if (fadeLevel > 0)
				{
					return true;
				}
			}
			else
			{
				if (fadeLevel < MaxFadeLevel)
				{
					return true;
				}
			}

			// The timer is cleared only when a transition completes, so the next one starts
			// counting from zero.
			fadeTimer = TimeSpan.Zero;
			return false;
		}

		protected void SetPermanentMarquee(TagSet tagSet)
		{
			//Used for the beginning of the title loop and some other screens.

			dialogueManager.Clear();

			dialogueManager.Add(new Dialogue
			{
				actor = null,
				addPeriod = false,
				addQuotes = false,
				expires = false,
				ignoreIfLineLastSpoken = false,
				line = uiContext.loc.GetSingleString(tagSet),
				name = null,
				nameIsInLine = false,
				suffix = null
			});
		}

		/// <summary>
		/// Subclasses return true to enable TryExitSubMenuForGroup.
		/// </summary>
		public virtual bool IsAPureLocalScreen
		{
			get { return false; }
		}
	}
}
