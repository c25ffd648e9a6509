/*
 * Sets up a BumperScreen with the given background, the next screen and the Calrinia music cue,
 * and marks that music as one-shot rather than repeating.
 */
using Pixel3D.Animations;
using RCRU.Engine;
using RCRU.Engine.LocalData;using RCRU.Engine.UI;

namespace RCRU.Screens
{
    internal class CalriniaScreen : BumperScreen
    {
        public CalriniaScreen(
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
                CueName.CalriniaMusic)
        {
        }

        protected override bool MusicIsOneShot { get { return true; } }
    }
}
