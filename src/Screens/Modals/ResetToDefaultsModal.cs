/*
 * Asks whether to reset a menu's settings to defaults. Confirm resets through the menu, and both
 * answers clear the menu's waiting flag and dismiss.
 */
using RCRU.Engine;
using RCRU.Engine.UI;

namespace RCRU.Screens.Modals
{
	internal class ResetToDefaultsModal : ModalMenu
	{
		private readonly LocalScreen screen;
		private readonly IResetToDefaults menu;

		public override string MessageTags => Symbols.ResetToDefaults;

		public ResetToDefaultsModal(IResetToDefaults menu, int width, LocalScreen screen) : base(width, 50)
		{
			this.screen = screen;
			this.menu = menu;
		}

		public override TransitionDirection OnConfirm(IReadOnlyContext context)
		{
			menu.ResetToDefaults(context);

			// Cleared on both paths, so the menu stops waiting whichever answer is given.
			menu.IsWaitingToReset = false;
			// A null screen skips dismissal, but the flag is still cleared.
			if (screen != null)
				screen.ScreenManager.DismissModal();
			return base.OnConfirm(context);
		}

		public override TransitionDirection OnCancel(IReadOnlyContext localContext)
		{
			menu.IsWaitingToReset = false;
			if (screen != null)
				screen.ScreenManager.DismissModal();
			return base.OnCancel(localContext);
		}
	}
}
