/*
 * Asks whether to discard changes: confirming calls AbandonChanges on the abandonee and cancelling
 * calls PreserveChanges. Either way, the owning screen's modal is then dismissed before the base
 * ModalMenu transition is returned.
 */
using RCRU.Engine.UI;

namespace RCRU.Screens.Modals
{
	class AbandonChangesModal : ModalMenu
	{
		private readonly IAbandonChanges abandonee;
		private readonly LocalScreen screen;

		public override string TitleTags { get { return Engine.Symbols.AbandonChanges; } }
		public override string MessageTags { get { return Engine.Symbols.AreYouSure; } }

		public AbandonChangesModal(IAbandonChanges abandonee, int width, LocalScreen screen)
			: base(width, 50)
		{
			this.abandonee = abandonee;
			this.screen = screen;
		}

		public override TransitionDirection OnConfirm(Engine.IReadOnlyContext context)
		{
			abandonee.AbandonChanges();

			// A null screen skips the dismissal; the abandonee callback and the base result still
			// apply.
			if (screen != null)
			{
				screen.ScreenManager.DismissModal();
			}

			return base.OnConfirm(context);
		}

		public override TransitionDirection OnCancel(Engine.IReadOnlyContext localContext)
		{
			abandonee.PreserveChanges();

			if (screen != null)
			{
				screen.ScreenManager.DismissModal();
			}

			return base.OnCancel(localContext);
		}
	}
}
