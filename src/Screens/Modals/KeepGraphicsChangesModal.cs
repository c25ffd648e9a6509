/*
 * Asks whether to keep newly applied graphics settings, and reverts them automatically if no
 * answer comes within 600 update ticks. Update counts the ticks, and DrawItemAt shows the
 * remaining ticks divided by 60 beside the message. Confirm accepts the changes, while cancel or
 * the timeout reverts them through the graphics menu. Every path dismisses the modal.
 */
using Pixel3D;
using RCRU.Engine;
using RCRU.Engine.UI;
using RCRU.Engine.UI.Options;

namespace RCRU.Screens.Modals
{
	internal class KeepGraphicsChangesModal : ModalMenu
	{
		private const int AutoRejectChangesTimeoutTicks = 600;

		private readonly LocalScreen screen;
		private readonly GraphicsSettingsMenu menu;
		/// <summary>
		/// Incremented once per Update, and drives both the timeout and the countdown text.
		/// </summary>
		private int frameCounter;
		/// <summary>
		/// Keeps the timeout from calling OnCancel again on later frames.
		/// </summary>
		private bool autoExited;

		public override string TitleTags => Symbols.AreYouSure;
		public override string MessageTags => Symbols.KeepChanges;

		public KeepGraphicsChangesModal(LocalScreen screen, GraphicsSettingsMenu menu, int width) : base(width, 50)
		{
			this.screen = screen;
			this.menu = menu;
		}

		public override void Update(IReadOnlyContext context, Definitions definitions)
		{
			base.Update(context, definitions);

			frameCounter++;

			// With a start of 0, this fires on the update where frameCounter reaches 600.
			if (!autoExited && TimeElapsed(0, AutoRejectChangesTimeoutTicks))
			{
				this.OnCancel(context);
				autoExited = true;
			}
		}

		public override Position DrawItemAt(int itemIndex, ref Position itemPosition, Position offset, CustomDrawContext drawContext, bool blink)
		{
			Position drawPos = base.DrawItemAt(itemIndex, ref itemPosition, offset, drawContext, blink);

			// Draw the count down here
			if (itemIndex == 0)
			{
				Position startPosition = itemPosition;
				int ticksRemaining = AutoRejectChangesTimeoutTicks - frameCounter;

				Microsoft.Xna.Framework.Rectangle textZone = new Microsoft.Xna.Framework.Rectangle(startPosition.X - 15, -startPosition.Y, Width - 8, Height - 8);
				// Uses integer division, so frame 0 shows 600/60 = 10 and frame 59 shows 541/60 =
				// 9.
				string text = (ticksRemaining / 60).ToString();
				drawContext.DrawAlignedString(drawContext.defaultFont, text, textZone, CustomDrawContext.Alignment.MiddleRight, Microsoft.Xna.Framework.Color.White);
			}

			return drawPos;
		}

		public bool TimeElapsed(int startedAtTick, int durationTicks)
		{
			// A start of -1 never counts as elapsed.
			if (startedAtTick == -1)
				return false;
			return frameCounter >= startedAtTick + durationTicks;
		}

		public override TransitionDirection OnConfirm(IReadOnlyContext context)
		{
			menu.AcceptGraphicsChanges();
			screen.ScreenManager.DismissModal();
			return base.OnConfirm(context);
		}

		public override TransitionDirection OnCancel(IReadOnlyContext localContext)
		{
			menu.RevertToPreviousGraphics(localContext);
			screen.ScreenManager.DismissModal();
			return base.OnCancel(localContext);
		}
	}
}
