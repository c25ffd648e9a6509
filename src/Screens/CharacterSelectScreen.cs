/*
 * Hosts a character selection menu on a menu screen and returns to the screen it was opened from.
 * Each update ticks the background and updates the menu. Once every player is ready, each slot's
 * choice is written into the game state, which can add, remove or change a player, or set a CPU
 * player in an arena. The parent's concrete type then decides the exit: a GameSetupScreen gets its
 * highlight moved, and a SaveGameScreen leads to a network lobby or a new save screen. Input goes
 * to one player at a time in multi-slot menus, and a menu select can open name entry for hero
 * characters.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fwd.rollback;
using Pixel3D;
using Pixel3D.Animations;
using RCRU.Engine.Actors;
using RCRU.Engine.UI;
using Symbols = RCRU.Engine.Symbols;
using RCRU.Engine;
using RCRU.Engine.Audio;
using RCRU.Engine.Controls;
using RCRU.Engine.Graphics;
using RCRU.Engine.Unlocks;
using RCRU.Helpers;

namespace RCRU.Screens
{
    /// <summary>
    /// Allows characters to be selected.
    /// </summary>
    class CharacterSelectScreen : LocalScreen
    {

        /// <summary>
        /// Reset and shown again on exit; its concrete type (GameSetupScreen, SaveGameScreen or
        /// other) picks the exit path.
        /// </summary>
        private readonly LocalScreen parent;
        /// <summary>
        /// Read with .Value only when the parent is a SaveGameScreen, so it must be set for that
        /// case.
        /// </summary>
        private readonly NetworkGameType? networkGameType;

        /// <summary>
        /// Menu updated, drawn and given input by this screen; its host is the character select
        /// menu, and its playerIndex field is read here as a control value.
        /// </summary>
        private readonly DrawableGameMenu localGameMenu;
		private readonly CharacterSelectMenu characterSelectMenu;
        private AnimationPlayer background;

        #region desire paths

        /// <summary>
        /// Create the CharacterSelectScreen.
        /// </summary>
        public CharacterSelectScreen(UIContext uiContext, RCRUGame game, CharacterSelectMenu menu, LocalScreen parent, NetworkGameType? networkGameType = null)
            : base(uiContext, game)
        {
            this.parent = parent;
            this.networkGameType = networkGameType;

            this.localGameMenu = new DrawableGameMenu { drawAllCarets = true };

            this.characterSelectMenu = menu;
            localGameMenu.host = characterSelectMenu;

            // Arena games use the background tagged both Background and Red; every other game type
            // uses the plain Background animation.
            if (menu.gameType == GameType.Arena)
            {
                background = new AnimationPlayer(game.definitions.characterSelectScreen[new TagSet(Symbols.Background, Symbols.Red)]);
            }
            else
            {
                background = new AnimationPlayer(game.definitions.characterSelectScreen[Symbols.Background]);
            }

            // Character select music starts as soon as the screen is constructed.
            uiContext.audioPlayer.PlayMenuMusic(CueName.CharacterSelectMusic, true, false);
        }

        public GameType GameType => characterSelectMenu.gameType;

        public override void Reset(GameMenu gameMenu)
        {
            base.Reset(gameMenu);
            localGameMenu.Reset();
            // HandleInput checks for -1 before routing input per player in multi-slot menus, so
            // this value must be restored on every reset.
            localGameMenu.playerIndex = -1;
            ((CharacterSelectMenu)localGameMenu.host).Reset();
        }

        protected override void UpdateScreen(GameMenu gameMenu)
        {
            background.Tick();

            // The menu update runs before the checks below, so a ready state or a -9 index set in
            // this update is handled in the same frame.
            localGameMenu.Update(localContext, uiContext.definitions);

            var menu = (CharacterSelectMenu)localGameMenu.host;

            if (!IsExiting && menu.AllPlayersReady())
            {
                // Each slot on the page is mapped to its player index before syncing, so the game
                // state is keyed by player rather than by slot.
                for (byte s = 0; s < menu.ItemsPerPage; s++)
                {
                    var playerIndexForSlot = menu.GetPlayerIndexForSlot(s);
                    SyncDropInStateForSlot((byte)playerIndexForSlot, menu);
                }
                ExitToParentScreen(gameMenu, menu, menu.singleSlotDidCancel);
                return;
            }

            // A playerIndex of -9 leaves as a cancel: drop-ins are cleared and a SaveGameScreen
            // parent is told the yearbook was opened.
            if (!IsExiting && localGameMenu.playerIndex == -9)
            {
                uiContext.hud.ClearDropIns();

                var saveScreen = parent as SaveGameScreen;
                saveScreen?.YearbookOpened();
                ExitToParentScreen(gameMenu, menu, true);
                return;
            }

            // Reached only when neither exit ran, so the menu is reset at the end of every such
            // frame.
            localGameMenu.Reset();
        }

        /// <summary>
        /// i is a player index; a single-slot menu reads slot 0 for any player, so with SlotCount 1
        /// and i = 2 the choice comes from selectedCharacters[0].
        /// </summary>
        private void SyncDropInStateForSlot(byte i, CharacterSelectMenu host)
        {
            var state = game.gameStateManager.GameState;

            var slotIndex = host.SlotCount == 1 ? 0 : i;

            var selectedCharacter = host.selectedCharacters[slotIndex];

            var unlockCollection = host.GetUnlockCollectionForSlot(slotIndex);
            var character = state.GetPlayerIncludeInactive(i);

            var ars = state.currentLevelBehaviour.arenaState;
            // Arena case: with no player in index i and that arena slot state equal to 2, a valid
            // choice becomes a CPU player on a GameSetupScreen parent's menu, and nothing else
            // changes.
            if (character == null && ars != null && ars.slotStates[i] == 2)
            {
                if (selectedCharacter.Valid)
                {
                    (parent as GameSetupScreen)?.localMenu.SetCpuPlayer(localContext, i, selectedCharacter.characterType, selectedCharacter.GetAnimationSet(state.definitions));
                }
            }
            else
            {
                // A cleared selection removes an existing player; with no player there is nothing
                // to do.
                if (!selectedCharacter.Valid)
                {
                    if (character != null)
                    {
                        game.gameStateManager.LocalRemovePlayer(i);
                    }
                    return;
                }

                if (character == null)
                {
                    // A new player gets the slot's unlock collection, character type and skin
                    // index.
                    game.gameStateManager.LocalAddPlayer(i, unlockCollection, selectedCharacter.characterType, selectedCharacter.skinIndex);
                }
                else
                {
                    // The shared update context is filled without input, as a menu context, before
                    // ChangePlayer uses it.
                    state.FillUpdateContextNoInput(game.gameStateManager.updateContext, isMenuContext: true);
                    state.ChangePlayer(game.gameStateManager.updateContext, i, selectedCharacter.GetAnimationSet(state.definitions));
                }
            }
        }

        private void ExitToParentScreen(GameMenu gameMenu, CharacterSelectMenu host, bool cancelled)
        {
            // The parent is reset first so it starts clean whether it is shown again or only used
            // to pick the path.
            parent.Reset(gameMenu);

            var setupParent = parent as GameSetupScreen;
            if (parent is GameSetupScreen)
            {
                // move highlight back to player select & player 1 (if single), or player select & player 1's fighting style (if co-op).
                if (host.SlotCount > 1)
                {
                    // Item and caret indices are set together so the highlight and caret stay on
                    // the same entry.
                    setupParent.localGameMenu.itemIndex = 1;
                    setupParent.localGameMenu.caretIndex = 1;
                }
                else
                {
                    setupParent.localGameMenu.itemIndex = 9;
                    setupParent.localGameMenu.caretIndex = 9;
                }
            }

            var save = parent as SaveGameScreen;
            if (save != null)
            {
                // Title screen built as the lobby's back target, marked as already transitioned
                // and as coming from the lobby.
                var tp = new TitleScreen(this.uiContext, localContext, game, TitleScreen.TitleState.Title);
                tp.SetToTitleTransitioned();
                tp.SetToFromLobby();

                // On confirm the lobby is added and this screen exits before the join runs, with
                // slot 0's unlocks and character serialized as join data.
                if (!cancelled)
                {
                    var lobby = new LobbyScreen(uiContext, game, tp);
                    ScreenManager.AddScreen(lobby);

                    ExitScreen();

                    // join the network game
                    lobby.JoinDialogueAsRogue(
                        uiContext.audioPlayer,
                        networkGameType.Value,
                        new PlayerJoinData
                        {
                            unlockCollection = characterSelectMenu.GetUnlockCollectionForSlot(0),
                            selectedCharacter = characterSelectMenu.selectedCharacters[0]
                        }.SerializePJD()
                    );
                }
                else
                {
                    // On cancel a new non-host SaveGameScreen is opened with this screen as its
                    // parent.
                    save = new SaveGameScreen(uiContext, game, this, networkGameType.Value, isHost: false);
                    ScreenManager.AddScreen(save);

                    ExitScreen();
                }
            }
            else
            {
                // Any other parent is simply added back to the screen manager.
                this.ScreenManager.AddScreen(parent);
                ExitScreen();
            }
        }

        public override void HandleInput(GameMenu gameMenu, MultiInputState currentInput, MultiInputState lastInput)
        {
            var menu = (CharacterSelectMenu)localGameMenu.host;

            if (!IsExiting)
            {
                // In multi-slot menus each of the four inputs is passed on only if that player
                // already has a valid choice or presses Jump or Start; selectedCharacters needs at
                // least four entries.
                if (menu.SlotCount > 1 && localGameMenu.playerIndex == -1)
                {
                    for (byte i = 0; i < 4; i++)
                    {
                        var input = localContext.AllPlayerInputs[i];
                        if (menu.selectedCharacters[i].Valid || input.WentDown(PlayerButton.Jump) || input.WentDown(PlayerButton.Start))
                        {
                            localGameMenu.InputForOne(localContext, uiContext.definitions, uiContext.audioPlayer, uiContext.loc, input, i);
                        }
                    }
                }
                else
                {
                    localGameMenu.HandleInput(localContext, uiContext.definitions, uiContext.audioPlayer, uiContext.loc);
                }
            }

            // Name entry opens only in local games and never while another NameEntryScreen is
            // open.
            if (!game.IsNetworkGame && !this.ScreenManager.HasScreen<NameEntryScreen>())
            {
                if (currentInput.IsMenuSelect(lastInput, null, out var playerIndex))
                {
                    // A single-slot menu maps any player's select to slot 0.
                    byte index = menu.SlotCount == 1 ? (byte)0 : (byte)playerIndex;
                    if (menu.PlayerChangingName(index))
                    {
                        var characterType = menu.selectedCharacters[index].characterType;
                        // Only hero characters can be renamed; menu music is cleared before the
                        // name entry screen opens.
                        if (characterType.IsHero())
                        {
                            MusicManager.SetMenuMusic(null, true, false);
                            var nes = new NameEntryScreen(uiContext, game, playerIndex, localContext.GameState, characterType, menu.selectedCharacters[index].GetAnimationSet(uiContext.definitions), this);
                            this.ScreenManager.AddScreen(nes);
                        }
                    }
                }
            }
        }

        protected override void DrawScreen(DrawableGameMenu gameMenu)
        {
            // Background is drawn first so the menu appears on top of it.
            Draw(background.CurrentFrame, Position.Zero, false);
            localGameMenu.Draw(DrawContext, true, true, true);
        }

        public override bool IsAPureLocalScreen => true;

        #endregion
    }
}
