/*
 * Shows a network error over the game over background animation and returns to the title on any
 * key press. The constructor queues the given message as a dialogue that never expires, which the
 * base Draw renders after DrawScreen. DrawScreen adds the background frame and a fixed localized
 * heading. The first pressed input exits this screen and pushes a new title screen that shares
 * this screen's local context.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Pixel3D;
using Pixel3D.Animations;
using RCRU.Engine;
using RCRU.Engine.UI;
using fwd.rollback;
using RCRU.Helpers;
using Common;

namespace RCRU.Screens
{
	/// <summary>
	/// An exit type local screen consisting of a dialogue about a network error.
	/// </summary>
	class NetworkPanicScreen : LocalScreen
	{
		AnimationPlayer background;

		public NetworkPanicScreen(UIContext uiContext, RCRUGame game, string localizedErrorMessage)
			: base(uiContext, game)
		{
			background = new AnimationPlayer(uiContext.definitions.gameOverScreen.DefaultAnimation);
			dialogueManager.Add(new Dialogue
			{
				actor = null,
				addPeriod = true,
				addQuotes = false,
				expires = false,
				ignoreIfLineLastSpoken = false,
				line = localizedErrorMessage,
				name = null,
				nameIsInLine = false,
				suffix = null
			});
		}

		protected override void UpdateScreen(GameMenu gameMenu)
		{
			// The cue is read before Tick advances the animation; an empty or whitespace name
			// means the current tick carries no sound.
			string cueName = background.CueThisTick();
			if (!string.IsNullOrWhiteSpace(cueName))
			{
				uiContext.audioPlayer.PlayCueGlobal(cueName, null);
			}
			background.Tick();
		}

		protected override void DrawScreen(DrawableGameMenu gameMenu)
		{
			//Draw the little animation for game over
			if (background.animation != null)
			{
				this.Draw(background.CurrentFrame, Position.Zero);
			}

			var readable = uiContext.loc.GetSingleString(Engine.Symbols.NetworkPanic);
			LineWrapping.Wrap(readable, DrawContext.output, 165, DrawContext.defaultFont, DrawContext.working, false);
			var widthPixels = (int)uiContext.defaultFont.MeasureString(DrawContext.output).X;
			// The heading is wrapped to 165 pixels, then centred in a box 50 high whose left edge
			// depends on the measured width: a 120-pixel line gives x = 60 - 150 = -90.
			var bounds = new Rectangle(widthPixels / 2 - 150, -125, widthPixels, 50);
			DrawContext.DrawAlignedString(uiContext.defaultFont, DrawContext.output.ToString(), bounds, CustomDrawContext.Alignment.BoundsCenter, NESColors.White, false, 1.5f);
		}

		public override void HandleInput(GameMenu gameMenu, MultiInputState currentInput, MultiInputState lastInput)
		{
			// Once exiting, further presses are ignored, so a single press adds only one title
			// screen.
			if (IsExiting)
			{
				return;
			}

			if (currentInput.AnythingWentDown(lastInput))
			{
				ExitToTitle();
			}
		}

		private void ExitToTitle()
		{
			ExitScreen();

			var title = new TitleScreen(uiContext, localContext, game, TitleScreen.TitleState.Title);
			title.SetToTitleTransitioned();
			ScreenManager.AddScreen(title, null);
		}

		public override bool IsAPureLocalScreen
		{
			get { return true; }
		}
	}
}
