/*
 * Shows a background animation as an intermission screen, plays any audio cue the animation gives
 * for the current tick, and starts menu music when the animation is at its start. When the
 * animation finishes, or when any input goes down, the screen adds the follow-on screen to the
 * screen manager and exits. Each of the two paths returns early once IsExiting is set. Subclasses
 * decide only whether the music loops.
 */
using Microsoft.Xna.Framework;
using Pixel3D;
using Pixel3D.Animations;
using RCRU.Engine;
using RCRU.Engine.LocalData;using RCRU.Engine.UI;
using RCRU.Helpers;

namespace RCRU.Screens
{
    internal abstract class BumperScreen : LocalScreen
    {
        protected readonly LocalScreen nextScreen;
        private readonly string cueSymbol;
        private AnimationPlayer background;

        /// <summary>
        /// When true, the music is requested without looping, because the second argument to
        /// PlayMenuMusic is its negation.
        /// </summary>
        protected abstract bool MusicIsOneShot { get; }

        protected BumperScreen(
            UIContext uiContext,
            LocalContext localContext,
            RCRUGame game,
            LocalScreen nextScreen,
            Animation background,
            string cueSymbol)
            : base(uiContext, game)
        {
            this.nextScreen = nextScreen;
            this.cueSymbol = cueSymbol;

            this.background = new AnimationPlayer(background);
            this.localContext = localContext;
        }

        protected override void UpdateScreen(GameMenu gameMenu)
        {
            var cue = this.background.CueThisTick();

            if (string.IsNullOrWhiteSpace(cue) == false)
                this.uiContext.audioPlayer.PlayCueGlobal(cue);

            // This test runs before Tick advances the player, so the music is requested while the
            // animation sits at tick 0 of frame 0.
            if (background.tick == 0 && this.background.frame == 0 &&
                string.IsNullOrWhiteSpace(this.cueSymbol) == false)
                this.uiContext.audioPlayer.PlayMenuMusic(this.cueSymbol, MusicIsOneShot == false, true);

            this.background.Tick();

            if (this.IsExiting) return;

            // A null animation never counts as done, so such a screen can only be left through
            // input.
            if (this.background.animation != null && this.background.Done)
            {
                this.ScreenManager.AddScreen(this.nextScreen);
                
                this.ExitScreen();
            }
        }

        public override void HandleInput(
            GameMenu gameMenu,
            fwd.rollback.MultiInputState currentInput,
            fwd.rollback.MultiInputState lastInput)
        {
            if (this.IsExiting) return;

            if (currentInput.AnythingWentDown(lastInput))
            {
                this.ScreenManager.AddScreen(this.nextScreen);
                
                this.ExitScreen();
            }
        }

        protected override void DrawScreen(DrawableGameMenu gameMenu)
        {
            if (this.background.animation != null)
                Draw(this.background.CurrentFrame, Position.Zero, false);
        }

        public override bool IsAPureLocalScreen { get { return true; } }
    }
}
