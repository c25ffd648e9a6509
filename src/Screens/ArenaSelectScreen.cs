/*
 * Shows the local arena selection menu over an animated background and hands control back to the
 * parent screen when the player finishes or cancels. The constructor makes an ArenaSelectMenu the
 * host of a DrawableGameMenu, and UpdateScreen and HandleInput then drive that menu each frame.
 * Both ways out leave in the same order: the parent is reset, re-added to the screen manager, and
 * then this screen exits.
 */
using Microsoft.Xna.Framework;
using Pixel3D;
using Pixel3D.Animations;
using RCRU.Engine;
using RCRU.Engine.Levels;
using RCRU.Engine.LocalData;
using RCRU.Engine.UI;
using RCRU.Helpers;

namespace RCRU.Screens
{
    public class ArenaSelectScreen : LocalScreen
    {
        /// <summary>
        /// Screen returned to on leaving; the -9 path casts it to GameSetupScreen, so that path
        /// needs a parent of that type.
        /// </summary>
        private readonly LocalScreen parent;
        private AnimationPlayer background;

        private readonly DrawableGameMenu localGameMenu;

        private readonly ArenaSelectMenu arenaSelectMenu;

        public ArenaSelectScreen(
            UIContext uiContext,
            RCRUGame game,
            ArenaState arenaState,
            Level selectedLevel,
            LocalScreen parent)
            : base(uiContext, game)
        {
            this.parent = parent;

            this.localGameMenu = new DrawableGameMenu();
            this.arenaSelectMenu = new ArenaSelectMenu(
                this.uiContext.definitions,
                this.localGameMenu,
                arenaState,
                selectedLevel,
                networking: false);
            // The menu and its host point at each other; HandleInput checks the host's type to
            // decide whether a cancel closes the screen.
            this.localGameMenu.host = this.arenaSelectMenu;

            var tagSet = new TagSet(Symbols.Background);
            this.background = new AnimationPlayer(this.uiContext.definitions.arenaSelectScreen[tagSet]);

            this.uiContext.audioPlayer.PlayMenuMusic(CueName.TitlesMusic, true, false);
        }

        public override void Reset(GameMenu gameMenu)
        {
            base.Reset(gameMenu);

            this.localGameMenu.Reset();
            // Setting -1 clears any earlier result, so the -9 case in UpdateScreen does not fire
            // again after a reset.
            this.localGameMenu.playerIndex = -1;
        }

        protected override void UpdateScreen(GameMenu gameMenu)
        {
            this.background.Tick();
            this.localGameMenu.Update(this.localContext, this.uiContext.definitions);

            if (this.IsExiting == false)
            {
                switch (this.localGameMenu.playerIndex)
                {
                    // On -9 the chosen level is stored in game state as the last arena level, and
                    // the parent's menu item and caret are both set to 4.
                    case -9:
                        parent.Reset(gameMenu);
                        this.ScreenManager.AddScreen(parent);
                        this.ExitScreen();
                        var p = (GameSetupScreen) parent;
                        localContext.GameState.lastArenaLevel = arenaSelectMenu.selectedLevel;
                        p.localGameMenu.itemIndex = 4;
                        p.localGameMenu.caretIndex = 4;
                        break;
                }
            }
        }

        public override void HandleInput(GameMenu gameMenu, fwd.rollback.MultiInputState currentInput, fwd.rollback.MultiInputState lastInput)
        {
            if (this.IsExiting == false)
            {
                this.localGameMenu.HandleInput(this.localContext, this.uiContext.definitions, this.uiContext.audioPlayer, this.uiContext.loc);
            }

            if (this.game.IsNetworkGame == false)
            {
                if (this.localGameMenu.host is ArenaSelectMenu)
                {
                    PlayerIndex playerIndex;
                    // A cancel returns to the parent the same way as the -9 path but does not
                    // store the selected level.
                    if (currentInput.IsMenuCancel(lastInput, null, out playerIndex))
                    {
                        parent.Reset(gameMenu);
                        this.ScreenManager.AddScreen(parent);
                        this.ExitScreen();
                    }
                }
            }
        }

        protected override void DrawScreen(DrawableGameMenu gameMenu)
        {
            this.Draw(this.background.CurrentFrame, Position.Zero, false);
            this.localGameMenu.Draw(this.DrawContext, drawHost: true, drawMenu: true, drawFooter: true);
        }

        public override bool IsAPureLocalScreen
        {
            get { return true; }
        }
    }
}
