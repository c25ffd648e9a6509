/*
 * Sets up a BumperScreen with the titles music, not marked one-shot, and draws a localized
 * recommendation message over whatever the base screen draws.
 */
using Microsoft.Xna.Framework;
using Pixel3D.Animations;
using RCRU.Engine;
using RCRU.Engine.LocalData;
using RCRU.Engine.UI;

namespace RCRU.Screens
{
    internal class ControllerScreen : BumperScreen
    {
        public ControllerScreen(
            UIContext uiContext,
            LocalContext localContext,
            RCRUGame game,
            LocalScreen nextScreen,
            Animation background)
            : base(
                uiContext,
                localContext,
                game,
                nextScreen,
                background,
                CueName.TitlesMusic)
        {
        }

        protected override bool MusicIsOneShot { get { return false; } }

        protected override void DrawScreen(DrawableGameMenu gameMenu)
        {
            base.DrawScreen(gameMenu);

            var message = this.uiContext.loc.GetSingleString(Symbols.Recommend);

            var width = (int)uiContext.defaultFont.MeasureString(message).X;

            // The rectangle is exactly as wide as the measured text and starts at minus half that
            // width, so left-aligned text ends up centred on x = 0; for example, a width of 120
            // spans -60 to 60, at y -195 with height 15.
            var rectangle = new Rectangle(-(width / 2), -195, width, 15);


            DrawContext.DrawAlignedString(
                uiContext.defaultFont,
                message,
                rectangle,
                CustomDrawContext.Alignment.Left,
                Common.NESColors.White);
        }
    }
}
