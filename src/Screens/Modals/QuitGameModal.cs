/*
 * Asks whether to quit the game, with a message that depends on how long the game has been
 * running. Confirm dismisses the modal and then exits.
 */
using RCRU.Engine;
using RCRU.Engine.UI;

namespace RCRU.Screens.Modals
{
    internal class QuitGameModal : ModalMenu
	{
		private readonly LocalScreen screen;

		public override string TitleTags => Symbols.QuitGame;
		/// <summary>
		/// Switches to the NeedBreak message once uptime reaches one full hour, so 59 minutes still
		/// shows DontNeedBreak.
		/// </summary>
		public override string MessageTags => (screen.game.Uptime.TotalHours >= 1.0) ? Symbols.NeedBreak : Symbols.DontNeedBreak;

		public QuitGameModal(LocalScreen screen) : base(150, 50)
		{
			this.screen = screen;
		}

		public override TransitionDirection OnConfirm(IReadOnlyContext context)
		{
			screen.ScreenManager.DismissModal();
			screen.ScreenManager.game.Exit();
			return base.OnConfirm(context);
		}

		public override TransitionDirection OnCancel(IReadOnlyContext localContext)
		{
			screen.ScreenManager.DismissModal();
			return base.OnCancel(localContext);
		}
	}
}
