/*
 * Runs local game setup. It builds a drawable menu hosted by a LocalGameSetupMenu and adds the
 * first player. Each frame, input goes to a showing warning modal, a sub-menu exit, player drop-in
 * or drop-out, or the menu itself, in that priority. UpdateScreen ends the screen when the setup
 * menu is ready to start, or returns to the parent when the menu's playerIndex is -9. Returning
 * resets and re-adds the parent, hands the menu to a LobbyScreen parent, and removes all local
 * players.
 */
using System;
using fwd.rollback;
using RCRU.Engine;
using RCRU.Engine.Actors;
using RCRU.Engine.Controllers;
using RCRU.Engine.LocalData;
using RCRU.Engine.Unlocks;
using RCRU.Engine.UI;

namespace RCRU.Screens
{
    class GameSetupScreen : LocalScreen
    {
        public readonly LocalScreen parent;

        public readonly DrawableGameMenu localGameMenu;
        public readonly LocalGameSetupMenu localMenu;
        public readonly UnlockCollection localUnlocks;
        readonly SaveGame saveGame;

        public GameSetupScreen(IReadOnlyContext localContext, UIContext uiContext, RCRUGame game, UnlockCollection localUnlocks, LocalScreen parent, SaveGame saveGame)
            : base(uiContext, game)
        {
            // The drawable menu must exist before the setup menu, which receives it, and its host
            // is then pointed back at the setup menu so each references the other.
            localGameMenu = new DrawableGameMenu();
            localMenu = new LocalGameSetupMenu(localContext, this, localGameMenu, null, localUnlocks, saveGame);
            localGameMenu.host = localMenu;
            localMenu.EnsureLevelIsCorrect(localContext);
            this.localUnlocks = localUnlocks;
            this.parent = parent;
            this.saveGame = saveGame;
            uiContext.audioPlayer.PlayMenuMusic(CueName.TitlesMusic, true, false);
            // Player 0 is added at construction, so setup opens with one player joined; the rest
            // join through HandleDropIn.
            localMenu.LazyAddPlayer(localContext, 0);
        }

        public override void Reset(GameMenu gameMenu)
        {
            base.Reset(gameMenu);
            localGameMenu.Reset();
            localGameMenu.playerIndex = -1;
            uiContext.audioPlayer.PlayMenuMusic(CueName.TitlesMusic, true, false);
        }

        public override void HandleInput(GameMenu gameMenu, MultiInputState currentInput, MultiInputState lastInput)
        {
            if (IsExiting)
            {
                return;
            }

            // Get an extra bit of input priority so we can pop out of the warning
            var setupMenu = localGameMenu.host as GameSetupMenu;
            // A player index above -1 means the warning modal is showing; while it is, it takes
            // all input and nothing else on this screen runs.
            if (setupMenu != null && setupMenu.warningModal.playerIndex > -1)
            {
                setupMenu.warningModal.HandleInput(localContext, localContext.Definitions, uiContext.audioPlayer, uiContext.loc);
                return;
            }

            // Short-circuiting keeps each frame to one handler: a sub-menu exit blocks drop-in,
            // and a handled drop-in blocks normal menu input.
            if (!TryExitSubMenuForGroup(localContext, localGameMenu, currentInput, lastInput)
                && !HandleDropIn(gameMenu))
            {
                localGameMenu.HandleInput(localContext, uiContext.definitions, uiContext.audioPlayer, uiContext.loc);
            }
        }

        /// <summary>
        /// Scans every player input and stops at the first one that acts, returning true so the
        /// caller skips menu input; remaining players are checked again next frame.
        /// </summary>
        bool HandleDropIn(GameMenu gameMenu)
        {
            for (byte iPlayer = 0; iPlayer < localContext.AllPlayerInputs.Length; iPlayer++)
            {
                var input = localContext.AllPlayerInputs[iPlayer];

                if (input.WentDown(PlayerButton.Grab) || input.WentDown(PlayerButton.Kick))
                {
                    // Grab or Kick backs out. A player not in the menu, or the last player in the
                    // game state, leaves the whole screen. Otherwise the player drops out only if
                    // ShouldDropOut allows; if not, the Jump check below still runs for that
                    // input.
                    uiContext.audioPlayer.PlayCueGlobal(CueName.NavNegativeSound);

                    // Remove player if they are currently playing
                    if (!localMenu.HasPlayer(iPlayer) || game.gameStateManager.GameState.GetAllPlayers(true).Count <= 1)
                    {
                        // Exit back to whatever screen
                        ExitToParentScreen(gameMenu);
                        return true;
                    }
                    else
                    {
                        if (localMenu.ShouldDropOut)
                        {
                            localMenu.RemovePlayer(iPlayer);
                            return true;
                        }
                    }
                }

                // Try to join
                if (input.WentDown(PlayerButton.Jump))
                {
                    if (localMenu.LazyAddPlayer(localContext, iPlayer))
                    {
                        uiContext.audioPlayer.PlayCueGlobal(CueName.NavPositiveSound);
                        return true;
                    }
                }
            }
            return false;
        }

        protected override void UpdateScreen(GameMenu gameMenu)
        {
            localGameMenu.Update(localContext, uiContext.definitions);

            // IsExiting is tested first because ExitToParentScreen may have given the drawable
            // menu to a LobbyScreen, and the cast to LocalGameSetupMenu would then fail.
            if (!IsExiting && ((LocalGameSetupMenu)localGameMenu.host).ReadyToStart)
            {
                ExitScreen();
            }
            if (!IsExiting && localGameMenu.playerIndex == -9)
            {
                uiContext.hud.ClearDropIns();
                ExitToParentScreen(gameMenu);
            }
        }

        public override void OnRemoved()
        {
        }

        void ExitToParentScreen(GameMenu gameMenu)
        {
            if (parent != null)
            {
                var lobby = parent as LobbyScreen;
                if (lobby != null)
                {
                    localGameMenu.host = lobby;
                }
                parent.Reset(gameMenu);
                ScreenManager.AddScreen(parent, null);
            }
            // Players are removed and drop-ins cleared even with no parent, so leaving always
            // empties the local player list.
            game.gameStateManager.LocalRemoveAllPlayers();
            uiContext.hud.ClearDropIns();

            ExitScreen();
        }

        protected override void DrawScreen(DrawableGameMenu gameMenu)
        {
            localGameMenu.Draw(DrawContext, true, true, true);
        }

        public override bool IsAPureLocalScreen
        {
            get { return true; }
        }
    }
}
