/*
 * Asks for confirmation before exiting to the title from the HUD. Both answers only dismiss the
 * modal and report a fixed transition direction.
 */
using RCRU.Engine;
using RCRU.Engine.UI;

namespace RCRU.Screens.Modals
{
    internal class ExitToTitleModal : ModalMenu
    {
        private readonly HUD screen;

        public override string TitleTags => Symbols.AreYouSure;
        public override string MessageTags => Symbols.ExitToTitleMessage;

        public ExitToTitleModal(HUD hud, int width) : base(width, 50)
        {
            screen = hud;
        }

        public override TransitionDirection OnConfirm(IReadOnlyContext context)
        {
            screen.ScreenManager.DismissModal();

            // Confirm always reports LeftToRight and cancel always reports RightToLeft, without
            // calling the base handlers.
            return TransitionDirection.LeftToRight;
        }

        public override TransitionDirection OnCancel(IReadOnlyContext context)
        {
            screen.ScreenManager.DismissModal();

            return TransitionDirection.RightToLeft;
        }
    }
}
