/*
 * Asks whether to delete the selected save game. Confirm deletes it through the save screen and
 * dismisses, while cancel only dismisses.
 */
using RCRU.Engine;
using RCRU.Engine.UI;

namespace RCRU.Screens.Modals
{
    internal class DeleteSaveGameModal : ModalMenu
	{
		private readonly SaveGameScreen screen;

		public override string MessageTags => Symbols.DeleteSaveGame;

		public DeleteSaveGameModal(SaveGameScreen screen) : base(150, 50)
		{
			this.screen = screen;
		}

		public override TransitionDirection OnConfirm(IReadOnlyContext context)
		{
			// Deletes before dismissing, and the returned transition comes from the base class.
			screen.DeleteSelectedSaveGame();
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
