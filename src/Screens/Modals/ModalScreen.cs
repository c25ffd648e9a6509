/*
 * Hosts a popup menu in its own DrawableGameMenu and closes it in two stages. Dismiss hides the
 * menu and sets exitCued, and the base ExitScreen runs only once the menu stops transitioning;
 * UpdateScreen and HandleInput keep retrying until then. When hosting an ExitArenaModal, it
 * dismisses itself if the local pause menu disappears, is not a PauseMenu, reports the modal
 * dismissed, or the level becomes a MenuLevel. In network games, the peer holding the owning
 * player's input copies that pause menu's Yes or No onto the caret.
 */
using System;
using fwd.p2p;
using fwd.rollback;
using Microsoft.Xna.Framework;
using RCRU.Engine;
using RCRU.Engine.Controllers;
using RCRU.Engine.LocalData;
using RCRU.Engine.LevelBehaviours;
using RCRU.Engine.UI;
using RCRU.Helpers;
using RCRU.Engine.Actors;

namespace RCRU.Screens.Modals
{
    class ModalScreen : LocalScreen, IAmModal, IAmAModalScreen
    {
        /// <summary>
        /// Set by Dismiss and cleared only by Reset. Once it is true, input is ignored and the
        /// screen exits as soon as the menu's transition ends.
        /// </summary>
        bool exitCued;

        public readonly DrawableGameMenu localHost;

        public ModalScreen(UIContext uiContext, RCRUGame game, LocalContext localContext, DrawableGameMenu localHost)
            : base(uiContext, game)
        {
            // Zero transition times and a zero fade level mean the screen itself shows no
            // transition or fade.
            IsPopup = true;
            IsHUD = false;
            this.localContext = localContext;
            this.localHost = localHost;
            TransitionOnTime = TimeSpan.Zero;
            TransitionOffTime = TimeSpan.Zero;
            fadeLevel = 0;
        }

        public int Width
        {
            // The size comes from the hosted menu's host, which must implement
            // IDrawableGameMenuHost or the cast throws.
            get { return ((IDrawableGameMenuHost)localHost.host).Width; }
        }

        public int Height
        {
            get { return ((IDrawableGameMenuHost)localHost.host).Height; }
        }

        /// <summary>
        /// After showing, the item, caret and selection all start at index 1, which the network
        /// sync in HandleInput treats as No.
        /// </summary>
        public void Show(DrawableGameMenu gameMenu, sbyte playerIndex = -1)
        {
            gameMenu.Show(playerIndex);
            gameMenu.itemIndex = 1;
            gameMenu.caretIndex = 1;
            gameMenu.selectedItemIndex = 1;
        }

        public override void Reset(GameMenu gameMenu)
        {
            // This resets the screen's own menu rather than the one passed in, and re-arms the
            // exit flag.
            var dgm = localHost;
            base.Reset(dgm);
            exitCued = false;
            dgm.Reset();
        }

        protected override void UpdateScreen(GameMenu gameMenu)
        {
            var dgm = localHost;
            if (exitCued && !dgm.IsTransitioning)
            {
                ExitScreen();
            }
            dgm.Update(localContext, uiContext.definitions);

            var modalHost = dgm.host as ExitArenaModal;
            if (modalHost != null)
            {
                var gameState = game.gameStateManager.GameState;
                // The modal follows the first game menu owned by a local player, which is where
                // the pause menu lives.
                GameMenu firstGameMenu = gameState.GetFirstLocalGameMenu(game.GetLocalPlayerBits());
                // Pause Menu adds a confirmation dialogue and gives us the value when it's done.
                if (!exitCued)
                {
                    if (firstGameMenu == null)
                    {
                        // Hero died. Menus cleaned up.
                        Dismiss();
                        return;
                    }
                    var pauseMenu = firstGameMenu.host as PauseMenu;
                    if (pauseMenu == null)
                    {
                        Dismiss();
                    }
                    if (pauseMenu != null && pauseMenu.IsModalDismissed)
                    {
                        Dismiss();
                    }
                    // If the game is about to change, we must let go of whatever the player wants to do
                    if (gameState.currentLevelBehaviour is MenuLevel)
                    {
                        Dismiss();
                    }
                }
            }
        }

        public override void ExitScreen()
        {
            // The base exit waits until the menu stops transitioning. The first call also starts
            // Dismiss, whose own call back into ExitScreen skips Dismiss because exitCued is
            // already set, so the two methods do not loop.
            if (localHost != null && !localHost.IsTransitioning)
            {
                base.ExitScreen();
            }
            if (!exitCued)
            {
                Dismiss();
            }
        }

        public void Dismiss()
        {
            if (localHost != null)
            {
                localHost.Hide();
            }
            exitCued = true;
            ExitScreen();
        }

        public override void HandleInput(GameMenu gameMenu, MultiInputState currentInput, MultiInputState lastInput)
        {
            if (IsExiting)
            {
                return;
            }

            var dgm = localHost;
            if (exitCued)
            {
                if (!dgm.IsTransitioning)
                {
                    ExitScreen();
                }
                return;
            }

            if (!TryExitSubMenuForGroup(localContext, dgm, currentInput, lastInput))
            {
                dgm.HandleInput(localContext, uiContext.definitions, uiContext.audioPlayer, uiContext.loc);
            }

            // Cancel is ignored while the menu transitions. A menu with playerIndex -1 has no
            // owner and any player's cancel dismisses it; otherwise only the owner's cancel
            // counts.
            if (!dgm.IsTransitioning)
            {
                PlayerIndex cancelIndex;
                if (currentInput.IsMenuCancel(lastInput, null, out cancelIndex))
                {
                    bool dismiss = false;
                    if (dgm.playerIndex == -1)
                    {
                        dismiss = true;
                    }
                    else
                    {
                        var pi = (PlayerIndex)dgm.playerIndex;
                        if (pi == cancelIndex)
                        {
                            dismiss = true;
                        }
                    }
                    if (dismiss)
                    {
                        Dismiss();
                    }
                }
            }

            // Only player indices 0 to 3 map to an InputAssignment flag; any other index leaves
            // hasOption false, and nothing is copied.
            if (game.IsNetworkGame && dgm.playerIndex != -1)
            {
                var character = localContext.GetPlayerIncludeInactive(dgm.playerIndex);
                if (character != null)
                {
                    var controller = (PlayerController)character.controller;
                    var gameState = game.gameStateManager.GameState;
                    bool hasOption = false;
                    var input = game.network.LocalPeerInfo.InputAssignment;
                    switch (dgm.playerIndex)
                    {
                        case 0:
                            hasOption = input.HasFlag(InputAssignment.Player1);
                            break;
                        case 1:
                            hasOption = input.HasFlag(InputAssignment.Player2);
                            break;
                        case 2:
                            hasOption = input.HasFlag(InputAssignment.Player3);
                            break;
                        case 3:
                            hasOption = input.HasFlag(InputAssignment.Player4);
                            break;
                    }

                    if (hasOption)
                    {
                        // The pause menu driven by that player's controller holds the Yes/No
                        // state; No maps to item 1 and Yes to item 0.
                        var pauseMenu = gameState.GetPauseMenuControlledBy(controller);
                        if (pauseMenu != null)
                        {
                            // Update NO and YES
                            if (pauseMenu.IsModalOnNo)
                            {
                                dgm.itemIndex = 1;
                                dgm.caretIndex = 1;
                            }
                            else if (pauseMenu.IsModalOnYes)
                            {
                                dgm.itemIndex = 0;
                                dgm.caretIndex = 0;
                            }

                            if (pauseMenu.IsModalDismissed)
                            {
                                Dismiss();
                            }
                        }
                    }
                }
            }
        }

        protected override void DrawScreen(DrawableGameMenu gameMenu)
        {
            var dgm = localHost;
            dgm.Draw(DrawContext, true, true, true);
        }

        public override bool IsAPureLocalScreen
        {
            get { return !IsHUD && (localHost != null); }
        }
    }
}
