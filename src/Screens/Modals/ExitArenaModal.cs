/*
 * Asks for confirmation to exit the arena. Both confirm and cancel only dismiss the modal, and the
 * returned transition direction comes from the base ModalMenu handlers.
 */
using RCRU.Engine;
using RCRU.Engine.UI;

namespace RCRU.Screens.Modals
{
    internal class ExitArenaModal : ModalMenu
	{
		private readonly LocalScreen screen;

		public override string TitleTags => Symbols.ExitArena;
		public override string MessageTags => Symbols.AreYouSure;

		public ExitArenaModal(LocalScreen screen) : base(150, 50)
		{
			this.screen = screen;
		}

		public override TransitionDirection OnConfirm(IReadOnlyContext context)
		{
			screen.ScreenManager.DismissModal();

			return base.OnConfirm(context);
		}

		public override TransitionDirection OnCancel(IReadOnlyContext localContext)
		{
			screen.ScreenManager.DismissModal();
			return base.OnCancel(localContext);
		}
	}
}
