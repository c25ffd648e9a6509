/*
 * Shows the bumper screen with its music played once, and adds a localized licensed-by line
 * centred horizontally at y -75.
 */
using RCRU.Configuration;
using RCRU.Engine;
using RCRU.Engine.UI;
using RCRU.Engine.LocalData;
using Pixel3D.Animations;
using Microsoft.Xna.Framework;
using Common;

namespace RCRU.Screens
{
    class LicensorScreen : BumperScreen
    {
        public LicensorScreen(UIContext uiContext, LocalContext localContext, RCRUGame game, LocalScreen nextScreen, Animation background)
            : base(uiContext, localContext, game, nextScreen, background, null)
        {
        }

        protected override bool MusicIsOneShot
        {
            get { return true; }
        }

        protected override void DrawScreen(DrawableGameMenu gameMenu)
        {
            base.DrawScreen(gameMenu);

            string licensedBy = uiContext.loc.GetSingleString(Symbols.LicensedBy);
            int stringWidth = (int)uiContext.defaultFont.MeasureString(licensedBy).X;
            // The rectangle starts at minus half the measured width, so text 80 units wide spans
            // -40 to 40 and is centred on x 0.
            var licensorPosition = new Rectangle(-stringWidth / 2, -75, stringWidth, 15);
            DrawContext.DrawAlignedString(uiContext.defaultFont, licensedBy, licensorPosition, CustomDrawContext.Alignment.Middle, NESColors.White);
        }
    }
}
