/*
 * Runs the yearbook-style save picker: it lists save previews, lets the player open the book,
 * choose or mark a save for deletion, then loads it and pushes the next screen. Control moves
 * through flags in order. Input or the opening sequence sets opened. Selecting sets showCircle,
 * and the circle animation finishing sets closing. When the closing animation is done,
 * LoadSaveGame runs. The screen hosts its own DrawableGameMenu, so the menu calls back into
 * GetCount, DrawItemAt, SelectItemAt and the layout properties here. The savedGames list and the
 * menu's itemIndex share one index, where an index past the last save means a new game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common;
using fwd.rollback;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Pixel3D;
using Pixel3D.Animations;
using RCRU.Engine;
using RCRU.Engine.LocalData;
using RCRU.Engine.Unlocks;
using RCRU.Engine.UI;
using RCRU.Engine.UI.Helpers;
using RCRU.Screens.Modals;
using RCRU.Helpers;
using Pixel3D.Extensions;
using RCRU.Engine.Levels;
using PlayerInput = RCRU.Engine.PlayerInput;
using GameState = RCRU.Engine.RCRUGameState;

namespace RCRU.Screens
{   
    /// <summary>
    /// allows you to select a save game to set the RCRUGameState's save
    /// </summary>
    public partial class SaveGameScreen : LocalScreen, IDrawableGameMenuHost, IGameMenuHost, ISubMenu, IDisposable
    {
        #region Constants and Fields
        /// <summary>
        /// Pixels the view moves per update toward the target position; within this distance it
        /// snaps to the target instead.
        /// </summary>
        private const int ScrollSpeed = 13;

        /// <summary>
        /// Save previews in menu order. Index i matches menu item i, and any index at or past Count
        /// stands for the empty "new save game" slot.
        /// </summary>
        public readonly List<SaveGame> savedGames = new List<SaveGame>();
        /// <summary>
        /// Plays the opening stages in turn and, once opened, holds the fully open page; its
        /// current frame also supplies the attachment points used for scrolling.
        /// </summary>
        private AnimationSequencer openingSequence;
        /// <summary>
        /// Front closing layer; it is drawn only while closing, and its Done flag decides when the
        /// save is loaded.
        /// </summary>
        private AnimationPlayer closingSequenceLayer1;
        private AnimationPlayer closingSequenceLayer2;
        private AnimationPlayer closingSequenceLayer3;
        /// <summary>
        /// Selection circle shown after a save is chosen; once it is Done the book starts closing.
        /// </summary>
        private AnimationPlayer circleSelect;
        
        /// <summary>
        /// Screen that opened this one; leaving or finishing returns to it or, for some parent
        /// types, replaces it.
        /// </summary>
        private readonly LocalScreen parent;

        /// <summary>
        /// Decides between the local path and the host or join network paths in LoadSaveGame, and
        /// which player name source is used.
        /// </summary>
        private readonly NetworkGameType networkGameType;
        private readonly bool isHost;

        /// <summary>
        /// Anchor attachment taken from the first frame of the fully open page; GetTargetPosition
        /// measures the scroll offset relative to it.
        /// </summary>
        private readonly Position referencePhotoPosition;

        /// <summary>
        /// True while the book is open and the menu takes updates; cleared for the whole closing
        /// phase.
        /// </summary>
        private bool opened;
        private bool closing;
        private bool showCircle;

        /// <summary>
        /// Scroll offset added to everything drawn from the book's animations; it eases toward
        /// GetTargetPosition each update.
        /// </summary>
        private Position position;

        /// <summary>
        /// Save marked for deletion by left/right; while set, Select opens a delete confirmation
        /// instead of starting the selection circle.
        /// </summary>
        public SaveGame toDelete;

        /// <summary>
        /// Everything is done using a local game menu to make operations easier in the context of a network game
        /// </summary>
        public readonly DrawableGameMenu localGameMenu;
        #endregion

        /// <summary>
        /// The menu's host is set to this screen before ResetScreen so that menu callbacks land
        /// here from the first update.
        /// </summary>
        public SaveGameScreen(UIContext uiContext, RCRUGame game, LocalScreen parent,
            NetworkGameType networkGameType, bool isHost = false)
            : base(uiContext, game)
        {
            this.parent = parent;
            this.networkGameType = networkGameType;
            this.isHost = isHost;

            // Read once here, so the anchor does not change when the opening sequence switches
            // frames.
            referencePhotoPosition = uiContext.definitions.saveGameScreen[Symbols.Yearbook100]
                .Frames[0].incomingAttachments[Symbols.Alex];
             
            localGameMenu = new DrawableGameMenu(); 
            localGameMenu.host = this; 
            ResetScreen();
        }

        /// <summary>
        /// Re-reads the save previews and restarts all animations, so a screen shown again starts
        /// closed with a fresh list.
        /// </summary>
        public override void Reset(GameMenu gameMenu)
        {
            base.Reset(gameMenu);
            ResetScreen();
        }

        public override void ExitScreen()
        {
            base.ExitScreen();
        }

        /// <summary>
        /// Scroll resets to zero before the list is reloaded; the list is cleared first so previews
        /// are not doubled on a second reset.
        /// </summary>
        private void ResetScreen()
        { 
            position = Position.Zero;

            savedGames.Clear();
            savedGames.AddRange(SaveGame.LoadSaveGamePreviews(uiContext.definitions));
            
            InitializeAnimations();
            uiContext.audioPlayer.PlayMenuMusic(CueName.TitlesMusic, true);
        }

        /// <summary>
        /// All three flags go back to false here, so the screen always restarts in the closed
        /// state.
        /// </summary>
        private void InitializeAnimations()
        {
            opened = false;
            closing = false;
            showCircle = false;

            // A new player each reset restarts the circle from its first frame, so Done is false
            // again.
            circleSelect = new AnimationPlayer(uiContext.definitions.saveGameScreen[new TagSet(new[] { Engine.Symbols.YearbookSelect })]);

            var transition = uiContext.definitions.saveGameScreen[new TagSet(new[] { Engine.Symbols.YearbookOpening })];
            var emptyTransition = uiContext.definitions.saveGameScreen[new TagSet(new[] { Engine.Symbols.Yearbook25 })];
            var emptyTransition1 = uiContext.definitions.saveGameScreen[new TagSet(new[] { Engine.Symbols.Yearbook50 })];
            var emptyTransition2 = uiContext.definitions.saveGameScreen[new TagSet(new[] { Engine.Symbols.Yearbook75 })];

            // Stages play in order: opening, then the three partial page turns; only the last
            // stage has a callback, which marks the book as opened.
            openingSequence = new AnimationSequencer(new AnimationPlayer(transition));
            openingSequence.AddWithoutRestart(emptyTransition, null);
            openingSequence.AddWithoutRestart(emptyTransition1, null);
            openingSequence.AddWithoutRestart(emptyTransition2, YearbookOpened);

            // The three closing layers are created fresh too. Layers 3 and 2 are drawn in every
            // state, and layer 1 only while closing.
            closingSequenceLayer3 = new AnimationPlayer(
                uiContext.definitions.saveGameScreen[new TagSet(new[] { Engine.Symbols.YearbookClosingBackground })]);
            closingSequenceLayer2 = new AnimationPlayer(
                uiContext.definitions.saveGameScreen[new TagSet(new[] { Engine.Symbols.YearbookClosingBackground2 })]);
            closingSequenceLayer1 = new AnimationPlayer(
                uiContext.definitions.saveGameScreen[new TagSet(new[] { Engine.Symbols.YearbookClosing })]);
        }

        /// <summary>
        /// Called from the end of the opening sequence or early from input. It replaces the
        /// sequence with the open page without restarting it, then moves the view by (-180, -270)
        /// so the eased scroll starts from there.
        /// </summary>
        public void YearbookOpened()
        {
            var open = uiContext.definitions.saveGameScreen[new TagSet(new[] { Engine.Symbols.Yearbook100 })];

            opened = true;
            openingSequence.Clear();
            openingSequence.SetWithoutRestart(open, null, false);
            position.Y -= 270;
            position.X -= 180;
        }

        /// <summary>
        /// Runs the state machine each update. The circle ticks until done, which starts closing.
        /// Closing ticks layer 1 and plays its sound cues, loading the save once the layer is done;
        /// otherwise the opening sequence ticks. While open, the menu updates and the view scrolls.
        /// </summary>
        protected override void UpdateScreen(GameMenu gameMenu)
        {
            base.UpdateScreen(gameMenu);

            // The circle keeps ticking after it is done; closing stays true from then on until a
            // reset.
            if (showCircle)
            {
                circleSelect.Tick();

                if (circleSelect.Done)
                {
                    // start closing the book
                    closing = true;
                }
            }

            if (closing)
            {
                opened = false;
                
                // Done is checked before this update's tick. The IsExiting guard stops a second
                // load on later updates, because ticking goes on after ExitScreen. When
                // LoadSaveGame returns false, the screen goes back to its parent.
                if (!IsExiting && closingSequenceLayer1.Done)
                {
                    // Scene done. Load up whatever happens next... 

                    if (!LoadSaveGame(game.gameStateManager.GameState.beta))
                    {
                        // Go back to the menu what brought us here 
                        ExitToParentMenu(localContext, uiContext.audioPlayer);
                    }
                    else
                    {
                        ExitScreen();
                    }
                }

                // Each tick may carry one sound cue name, which is played globally when it is not
                // blank.
                closingSequenceLayer1.Tick();
                string cueName = closingSequenceLayer1.CueThisTick();

                if (!String.IsNullOrWhiteSpace(cueName))
                    uiContext.audioPlayer.PlayCueGlobal(cueName, null);
            }
            else
            {
                // The sequencer takes the audio player so its stages can play their own cues.
                openingSequence.Tick(uiContext.audioPlayer);
            }

            // The menu updates only while open, so navigation is ignored during the opening and
            // closing animations.
            if (opened)
            {
                localGameMenu.Update(localContext, uiContext.definitions);

                // Each axis moves at most ScrollSpeed per update. For example, with X at 0 and a
                // target of -30, X goes to -13, then -26, then snaps by -4 to -30 because the gap
                // of 4 is at most 13.
                var targetPosition = GetTargetPosition();
                Position newPositionDelta = Position.Zero;

                if (targetPosition.X < position.X)
                {
                    newPositionDelta.X -= ScrollSpeed;
                }
                else if (targetPosition.X > position.X)
                {
                    newPositionDelta.X += ScrollSpeed;
                }

                if (targetPosition.Y > position.Y)
                {
                    newPositionDelta.Y += ScrollSpeed;
                }
                else if (targetPosition.Y < position.Y)
                {
                    newPositionDelta.Y -= ScrollSpeed;
                }

                // Snapping overrides the step once the gap is at most ScrollSpeed, so the view
                // lands exactly on the target and never oscillates around it.
                int distanceX = Math.Abs(position.X - targetPosition.X);

                if (distanceX <= ScrollSpeed)
                {
                    newPositionDelta.X = targetPosition.X - position.X;
                }

                int distanceY = Math.Abs(position.Y - targetPosition.Y);

                if (distanceY <= ScrollSpeed)
                {
                    newPositionDelta.Y = targetPosition.Y - position.Y;
                }

                if (newPositionDelta != Position.Zero)
                {
                    position += newPositionDelta;
                }
            }
        }

        /// <summary>
        /// Returns false to send the player back to the parent menu, and true when a next screen
        /// has been set up. For a network game it returns false at once without touching players.
        /// </summary>
        private bool LoadSaveGame(bool beta)
        {
            Language language = uiContext.localSettings.language;

            if (localContext.IsNetworkGame)
            {
                return false;
            }
            else
            {
                // Existing drop-ins and players are cleared before the save is applied, so the
                // chosen save starts with no one left over.
                uiContext.hud.ClearDropIns();
                game.gameStateManager.LocalRemoveAllPlayers();

                SaveGame saveGame;

                // An index inside the list reads the full save from its file. Past the end, the
                // empty slot, a new save is created and written at once so it exists on disk.
                if (savedGames.Count - 1 >= localGameMenu.itemIndex)
                {
                    saveGame = SaveGame.ReadFromFile(uiContext.definitions, 
                        savedGames[localGameMenu.itemIndex].filename, 
                        game.exclusiveKunioRiki);
                }
                else
                {
                    saveGame = SaveGame.NewGame(uiContext.definitions, language, 
                        beta, game.exclusiveKunioRiki);
                    saveGame.WriteToFile(localContext.Definitions);
                }

                uiContext.localSettings.currentSave = saveGame;
                // The save is applied to the game state before the character check below, which
                // reads story progress from the manager's game state.
                game.gameStateManager.LoadSaveGame(saveGame);
            
                localContext.GameState.language = language;
                localContext.GameState.typeSpeed = (byte)uiContext.localSettings.typeSpeed;
                localContext.GameState.friendlyFire = uiContext.localSettings.friendlyFire;

                // If the saved character is not available in that unlockCollection, then pick a different 
                // one.
                if (networkGameType == NetworkGameType.Local)
                {
                    // player 1 character. So, this is preserved

                    uiContext.localSettings.currentSaveMode = SaveMode.Local;

                    uiContext.hud.SetDropInSource(saveGame.unlocks);

                    // The mask depends on whether the story is at act 0, whether it was won and
                    // reset, and the exclusive character flag. If player 1's saved character is
                    // not available under it, a random available one replaces it in the save.
                    ulong mask = UnlockCollection.GetMaskFor(false, 
                        game.gameStateManager.GameState.storyProgress.Act == 0,
                        game.gameStateManager.GameState.storyProgress.wonAndResetStory,
                        saveGame.unlocks.HasExclusiveKunioAndRiki);
                    
                    if (!saveGame.unlocks.IsAvailable(saveGame.selectedCharacters[0].characterType, mask))
                    {
                        saveGame.selectedCharacters[0] = new SelectedCharacter(
                            saveGame.unlocks.GetRandomAvailable(localContext.GameState.random, mask));
                    }

                    // The local path moves to the save's last level and spawn point, then puts
                    // game setup on top of this screen.
                    localContext.LocalSetAsCurrentLevel(saveGame.storyProgress.lastLevel, 
                        saveGame.storyProgress.lastLevelTargetSpawn);
                    
                    LocalScreen gameSetupScreen = new GameSetupScreen(localContext, uiContext,
                        game, saveGame.unlocks, this, saveGame); 
                    ScreenManager.AddScreen(gameSetupScreen);
                }
                else
                {
                    // Network play has no drop-in source from the save.
                    uiContext.hud.SetDropInSource(null);

                    // Network game
                    if (isHost)
                    {
                        uiContext.localSettings.currentSaveMode = SaveMode.OnlineHost;

                        // On success the lobby behind is exited; on failure LoadSaveGame returns
                        // false so UpdateScreen goes back to the parent.
                        if (TryStartNetworkGameAsHost(saveGame))
                        {
                            // we're all semi-done... 
                            parent.ExitScreen(); // exit the LobbyScreen behind us 
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        uiContext.localSettings.currentSaveMode = SaveMode.OnlineJoin;
                        // The joining path checks availability the same way as the local path. The
                        // result goes into a local copy, so the save's own selected character is
                        // left unchanged.
                        ulong mask = UnlockCollection.GetMaskFor(false,
                            game.gameStateManager.GameState.storyProgress.Act == 0,
                            game.gameStateManager.GameState.storyProgress.wonAndResetStory,
                            saveGame.unlocks.HasExclusiveKunioAndRiki);
                        SelectedCharacter selectedCharacter = saveGame.selectedCharacters[0];

                        if (!saveGame.unlocks.IsAvailable(selectedCharacter.characterType, mask))
                        {
                            selectedCharacter = new SelectedCharacter(
                                saveGame.unlocks.GetRandomAvailable(localContext.GameState.random, mask));
                        }

                        // A one-slot character select is built with the chosen character in slot
                        // 0, then shown in its own screen while this screen exits.
                        var characterSelect = new CharacterSelectMenu(localContext, localContext.GameState,
                            1, 0, default(GameType), localGameMenu, false, null, saveGame.unlocks); 
                        characterSelect.SetCpuCharacter(localContext, CharacterSelectMenu.SlotState.Cpu, 
                            selectedCharacter, 0); 
                        LocalScreen characterSelectScreen = new CharacterSelectScreen(uiContext,
                            game, characterSelect, this, networkGameType); 
                        ScreenManager.AddScreen(characterSelectScreen); 

                        ExitScreen();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false without changing anything when the game cannot start or join a network
        /// game. Otherwise it switches to the game setup level, copies type speed and language from
        /// the local settings, and starts the game with serialized join data and a name.
        /// </summary>
        private bool TryStartNetworkGameAsHost(SaveGame saveGame)
        {
            if (!game.CanStartOrJoinNetworkGame)
            {
                return false;
            }

            Level gameSetupLevel = localContext.Definitions.levels["uilevels\\game-setup"];
            localContext.LocalSetAsCurrentLevel(gameSetupLevel, Symbols.DefaultSpawn);

            // GameState already contains the save game, but it does not know about localContext
            GameState gameState = game.gameStateManager.GameState; 
            gameState.typeSpeed = (byte)localContext.LocalSettings.typeSpeed;
            gameState.language = localContext.LocalSettings.language;

            // The join data carries the save's unlocks and player 1's character, serialized for
            // the network start.
            var joinedState = new PlayerJoinData
            {
                unlockCollection = saveGame.unlocks,
                selectedCharacter = saveGame.selectedCharacters[0]
            };
            var serializedJoinedState = joinedState.SerializePJD();

            // The game name is the localized format string filled with the resolved player name.
            var declaredPlayerName = ResolvePlayerName(); 

            string gameName = 
                String.Format(uiContext.loc.GetSingleString(Symbols.PlayerGameName), 
                    declaredPlayerName);
            return game.StartNetworkGame(gameState.language, networkGameType, 
                serializedJoinedState, declaredPlayerName, gameName);
        }

        /// <summary>
        /// Local, LAN and Internet games use the name from the settings. The platform types use the
        /// platform name and fall back to the settings name when it is null. Any other value
        /// throws.
        /// </summary>
        private string ResolvePlayerName()
        {
            switch (networkGameType)
            {
                case NetworkGameType.Local:
                case NetworkGameType.LanOnly:
                case NetworkGameType.Internet:
                    return game.localSettings.playerName;
                case NetworkGameType.SteamOrGalaxyInviteOnly:
                case NetworkGameType.SteamOrGalaxyFriendsOnly:
                case NetworkGameType.SteamOrGalaxyPublic:
                    // Falls back to the local setting when the platform gives no name.
                    return PlatformHelpers.PlayerName ?? game.localSettings.playerName;
                default:
                    throw new ArgumentOutOfRangeException(); 
            }
        }

        /// <summary>
        /// Computes where the view should scroll to bring the selected save's photo into place. The
        /// result is relativeToAlex + (reference - attachment), so the empty slot, whose attachment
        /// equals the reference, yields the fixed base position.
        /// </summary>
        private Position GetTargetPosition()
        {
            // Fixed base offset of (-150, -1495) from the anchor attachment.
            Position relativeToAlex = referencePhotoPosition + new Position(-150, -1520+25, 0);

            Position attachmentPosition;
            // The attachment comes from the current opening frame, looked up by the first selected
            // character of the save, so each character type has its own photo spot on the page.
            if (savedGames.Count - 1 >= localGameMenu.itemIndex)
            {
                SaveGame saveGame = savedGames[localGameMenu.itemIndex];
                if (saveGame != null)
                {
                    var sym = Definitions.GetSymbol(saveGame.FirstSelectedCharacterOrDefault.characterType);
                    attachmentPosition = openingSequence.CurrentFrame.incomingAttachments[sym];
                }
                else
                {  
                    attachmentPosition = referencePhotoPosition; // can't scroll down
                }
            }
            else
            {
                // can't scroll down anymore
                attachmentPosition = referencePhotoPosition; 
            }
            // How far the selected photo sits from the anchor, applied in reverse so the view
            // follows it.
            var nowRelativePosition = referencePhotoPosition - attachmentPosition;
            return relativeToAlex + nowRelativePosition;
        }
        #region Handle Input
        /// <summary>
        /// Ignored while exiting or closing. Otherwise the menu first gets the input unless a
        /// submenu group exit handles it, and then come the open, select and skip checks.
        /// </summary>
        public override void HandleInput(GameMenu gameMenu, MultiInputState currentInput, 
            MultiInputState lastInput)
        {
            if (IsExiting || closing)
                return;

            // The menu gets the input only when TryExitSubMenuForGroup returns false.
            if (!TryExitSubMenuForGroup(localContext, localGameMenu, currentInput, lastInput))
            {
                localGameMenu.HandleInput(localContext, uiContext.definitions, uiContext.audioPlayer, 
                    uiContext.loc);
            }

            PlayerIndex selectedPlayer;

            // Select starts the circle only when no save is marked for deletion; with one marked,
            // SelectItemAt shows the delete modal instead.
            if (opened && currentInput.IsMenuSelect(lastInput, null, out selectedPlayer))
            {
                if (toDelete == null)
                    showCircle = true;
            }

            PlayerIndex cancelledPlayer;
            // Before the book is open, any button except cancel opens it at once, skipping the
            // rest of the opening animation.
            if (!closing && !opened)
            {
                // A seperate check is required because open doesn't care if either mouse or keyboard is clicked
                
                if (!currentInput.IsMenuCancel(lastInput, null, out cancelledPlayer) 
                    && currentInput.AnythingWentDown(lastInput))
                {
                    YearbookOpened();
                } 
            }

            // Once the circle has begun, any non-cancel press jumps the scroll to its target and
            // moves the circle to its last frame, so the next update sees it done and starts
            // closing.
            if (showCircle && circleSelect.tick > 0)
            {
                 
                if (!currentInput.IsMenuCancel(lastInput, null, out cancelledPlayer) 
                    && currentInput.AnythingWentDown(lastInput))
                {
                    // Skip to the target position. Only triggers if the animation is started 
                    Position target = GetTargetPosition();
                    position = target; 
                    circleSelect.frame = circleSelect.animation.FrameCount - 1; 
                } 
            } 
        }

        /// <summary>
        /// Custom input from the menu. Vertical moves and action buttons clear the delete mark, and
        /// left/right toggles it on the selected save.
        /// </summary>
        public void CustomInput(IReadOnlyContext context, IAudioPlayer audioPlayer, 
            ILocalizationProvider loc, PlayerInput input, int playerIndex)
        {
            if (IsExiting || closing)
                return;

            if (input.WentDownDirection(PlayerButton.Up) || input.WentDownDirection(PlayerButton.Down) ||
                input.WentDown(PlayerButton.Special) || input.WentDown(PlayerButton.Select) ||
                input.WentDown(PlayerButton.Block) || input.WentDown(PlayerButton.Use))
            {
                toDelete = null; // don't delete it if you navigate away else where 
            }

            // Only real saves can be marked; the new-game slot at or past Count is skipped.
            if (input.WentDownDirection(PlayerButton.Right) || input.WentDownDirection(PlayerButton.Left))
            {
                if (localGameMenu.itemIndex <= savedGames.Count - 1)
                {
                    SaveGame saveGame = savedGames[localGameMenu.itemIndex];

                    // Pressing left/right again on the same save unmarks it; on another save it
                    // moves the mark there.
                    toDelete = toDelete == saveGame ? null : saveGame;
                    audioPlayer.PlayCueGlobal(CueName.NavPositiveSound, null);
                }
            }
        }

        /// <summary>
        /// Returns false while the selection circle is showing, and true otherwise.
        /// </summary>
        public bool OnPreviousItem(IReadOnlyContext context, int previousIndex, 
            IAudioPlayer audioPlayer)
        {
            return !showCircle;
        }

        public bool OnNextItem(IReadOnlyContext context, int previousIndex, 
            IAudioPlayer audioPlayer)
        {
            return !showCircle;
        }
        #endregion
        #region Draw
        /// <summary>
        /// Fills the display with black, then draws background layers 3 and 2, then the closing
        /// layer or the opening page, then the menu items and the circle on top, all offset by the
        /// scroll position except the circle.
        /// </summary>
        protected override void DrawScreen(DrawableGameMenu gameMenu)
        {
            // closing sequence animation looks weird if we scroll down (but we still want to draw that way)
            Position drawPosition = position; 
            DrawContext.DrawFilledRectangle(new Vector2(DrawContext.Camera.DisplayBounds.X, 
                DrawContext.Camera.DisplayBounds.Y), new Vector2(DrawContext.Camera.DisplayBounds.Width, 
                DrawContext.Camera.DisplayBounds.Height), Color.Black);

            // Background layers are drawn from their current frames even before closing; they are
            // not ticked in UpdateScreen.
            this.Draw(closingSequenceLayer3.CurrentFrame, drawPosition); 
            this.Draw(closingSequenceLayer2.CurrentFrame, drawPosition);

            if (closing)
            {
                // Drawing clears showCircle while closing, so the circle is not ticked or drawn
                // again once the book starts closing.
                showCircle = false; // stop glitching it out
                drawPosition.X += 1;
                this.Draw(closingSequenceLayer1.CurrentFrame, drawPosition);
            }
            else
            {
                this.Draw(openingSequence.CurrentFrame, drawPosition);

                if (opened)
                {
                    // draw insertable photos (and any UI needs) only when the menu is opened, but before circle
                    localGameMenu.Draw(DrawContext, true);
                }
            }

            if (showCircle)
            {
                // The circle uses a fixed screen position and ignores the scroll offset.
                this.Draw(circleSelect.CurrentFrame, new Position(-42, 72, 0));
            }
        }

        /// <summary>
        /// One more item than there are saves, for the new-save slot, and never fewer than 4. For
        /// example, 2 saves give 4 items and 5 saves give 6.
        /// </summary>
        public int GetCount(Definitions definitions)
        {
            return Math.Max(4, savedGames.Count + 1);
        }

        /// <summary>
        /// Always provides a title: the uppercase "choose your save game" string in the settings
        /// language.
        /// </summary>
        public bool TryGetTitle(CustomDrawContext drawContext, out string title, out Color color)
        {
            Language language = drawContext.localSettings.language;

            title = drawContext.definitions.GetSingleStringUppercase(Engine.Symbols.ChooseYourSaveGame, 
                language);
            color = NESColors.ColumbiaBlue; // light blue
            return true;
        }

        /// <summary>
        /// draws the initials of the owner(s) and game completion status
        /// </summary>
        public Position DrawItemAt(int itemIndex, ref Position itemPosition, Position offset, 
            CustomDrawContext drawContext, bool blink)
        {
            // Works on a copy of the item position and moves it up 19, plus 4 more per row below
            // the first on the page. The returned copy is pushed right 162 when this save is
            // marked for deletion.
            Position position = itemPosition;
            position.Y -= 19;

            // Row within the current page. For example, the third visible row gives 2, so the text
            // moves up 19 + 8 = 27 and the portrait goes to Y = 84 - 38 = 46.
            int current = itemIndex - localGameMenu.pageStart;

            if(current > 0)
                position.Y -= current * 4; 

            Language language = drawContext.localSettings.language;

            Position savedGamesPosition = position;
            savedGamesPosition.X += 19;

            // A save is drawn only for an index inside the list with a non-null preview; anything
            // else draws the "empty" slot.
            bool hasSave = false; 
            if (savedGames.Count - 1 >= itemIndex)
            {
                if (savedGames[itemIndex] != null)
                {
                    hasSave = true; 
                }
            }

            if (hasSave)
            {
                SaveGame saveGame = savedGames[itemIndex];

                // portrait photos
                var animationSet = saveGame.FirstSelectedCharacterOrDefault
                    .GetAnimationSet(drawContext.definitions);
                Animation head = animationSet[Engine.Symbols.Head];
                Position drawPosition = new Position(5, 84 + (-19 * current), 0);
                head.Frames[0].Draw(drawContext, drawPosition);

                // Finished saves show in a different colour with a "+" prefix. A missing story
                // progress counts as not won.
                bool won = saveGame.storyProgress != null && saveGame.storyProgress.WonTheGameOrNewGamePlus;

                Color textColor = won ? NESColors.CornflowerBlue : NESColors.White;
                string lastLevel = drawContext.definitions.GetSingleString(
                    saveGame.lastLevelBehaviour, language) ?? drawContext.definitions.MissingLevelName;
                // The line reads as the optional "+", the last level name (or the missing-level
                // name), and the completion percent in brackets.
                string lineText = String.Format("{0}{1} ({2}%)", won ? "+" : "", lastLevel, 
                    saveGame.storyPercentComplete);

                if(this.localGameMenu != null && this.localGameMenu.host != null)
                {
                    Position itemPositionFixed = new Position(position.X + 19, position.Y, position.Z);
                    localGameMenu.host.DrawScrollingLine(localGameMenu, drawContext, itemPosition, 
                        itemPositionFixed, itemIndex, 
                        lineText,
                        textColor, false);
                }

                // draw a delete button at the location also
                Draw(delete.CurrentFrame, new Position(158, 89+ (-19*current), 0), NESColors.Coquelicot);

                // The returned position moves right when this row is the one marked for deletion.
                if (toDelete == saveGame)
                {
                    position.X += 162;
                }
            }
            else
            {
                // If there's no save file, we'll load "Empty"
                Animation frame = drawContext.definitions.saveGameScreen.animations[Engine.Symbols.Empty];
                // Empty slots draw the "empty" frame in the portrait spot and the localized "new
                // save game" text.
                Position drawPosition = new Position(5, 84 + (-19 * current), 0);
                frame.Frames[0].Draw(drawContext, drawPosition); 

                string newSaveGame = drawContext.definitions.GetSingleString(Engine.Symbols.NewSaveGame, language); 
                drawContext.DrawString(drawContext.defaultFont, newSaveGame, savedGamesPosition.ToDisplay,
                    NESColors.Jasmine);
            } 
             
            // Both the caller's position and the returned copy move up 15 after each item.
            itemPosition.Y -= 15;
            position.Y -= 15;
             
            return position;
        }
        #endregion
        #region Helpers
        /// <summary>
        /// When the selected save is the one marked for deletion, a modal asking to confirm is
        /// pushed; otherwise nothing is loaded here. It always returns true.
        /// </summary>
        public bool SelectItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, 
            IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
        {
            // The Count > 0 check keeps the list lookup from running on an empty list.
            if (savedGames.Count > 0 && localGameMenu.itemIndex <= savedGames.Count - 1)
            {
                SaveGame saveGame = savedGames[localGameMenu.itemIndex];

                if (toDelete == saveGame)
                {
                    // spawn a modal dialog asking if we're sure...

                    DrawableGameMenu modalGameMenu = new DrawableGameMenu {  
                        host = new DeleteSaveGameModal(this)
                    };

                    ModalScreen modalScreen = new ModalScreen(uiContext, game, localContext, modalGameMenu);
                    modalScreen.Show(modalGameMenu);

                    ScreenManager.AddScreen(modalScreen);
                }
            }

            // Update has an empty body, so this call has no effect.
            Update(context, uiContext.definitions);
            return true;
        }

        /// <summary>
        /// Cancel goes back to the parent menu and returns false.
        /// </summary>
        public bool CancelItemAt(int itemIndex, IReadOnlyContext context, Definitions definitions, 
            IAudioPlayer audioPlayer, ILocalizationProvider loc, int playerIndex)
        {
            ExitToParentMenu(context, audioPlayer);
            
            return false;
        }

        /// <summary>
        /// Does nothing if already exiting. It exits this screen and restores the previous screen.
        /// A character select parent is not re-added; a new title and lobby are built in its place.
        /// A lobby parent becomes the host of this screen's menu.
        /// </summary>
        public void ExitToParentMenu(IReadOnlyContext context, IAudioPlayer audioPlayer)
        {
            if (IsExiting)
                return;

            ExitScreen(); 

            var parentLobby = parent as LobbyScreen; 
            if (parentLobby != null)
            {
                localGameMenu.host = parentLobby; 
            } 

            // With a character select parent, the title screen is set to its transitioned,
            // from-lobby state and becomes the new lobby's parent.
            var characterSelect = parent as CharacterSelectScreen; 

            if (characterSelect != null)
            { 
                TitleScreen title = new TitleScreen(uiContext, localContext, game,
                    TitleScreen.TitleState.Title); 
                title.SetToTitleTransitioned(); 
                title.SetToFromLobby(); 

                LobbyScreen lobbyScreen = new LobbyScreen(uiContext, game, title);                
                ScreenManager.AddScreen(lobbyScreen);
            }
            else
            {
                // Any other parent, including a lobby, is added back to the screen manager.
                ScreenManager.AddScreen(parent);
            }

            audioPlayer.PlayCueGlobal(CueName.NavNegativeSound, null);
        }

        /// <summary>
        /// Hit box 140 by 17, starting 19 right of the menu start and 30 up, moved up 4 more per
        /// item index.
        /// </summary>
        public Rectangle? GetItemHitZone(Position start, int itemIndex)
        {
            return new Rectangle(start.X + 19, start.Y - 30 - (itemIndex * 4), 140, 17);
        }

        public bool ShouldDrawCaret(int itemIndex)
        {
            return true;
        }

        public bool DeferLayout
        {
            get
            {
                return false;
            }
        }

        public bool IsActive
        {
            get
            {
                return true;
            }
        }

        public Position Position
        {
            get
            {
                return new Position(-18, 120, 0);
            }
        }

        public int Width
        {
            get
            {
                return 193;
            }
        }

        public int Height
        {
            get
            {
                return 100;
            }
        }

        /// <summary>
        /// Four rows per page, matching the minimum item count in GetCount.
        /// </summary>
        public int ItemsPerPage
        {
            get
            {
                return 4;
            }
        }

        public TransitionDirection? Transition
        {
            get
            {
                return TransitionDirection.RightToLeft;
            }
        }

        public bool HasBackground
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// No reason to be circular
        /// </summary>
        public bool IsCircular
        {
            get 
            {
                return false; 
            }
        }

        /// <summary>
        /// nothing wants you to go left right here
        /// </summary>
        public bool UseLeftRightSelection
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Up|Down|Select|Cancel
        /// </summary>
        public bool UseLeftRightNavigation
        {
            get 
            { 
                return false; 
            }
        }

        public bool UseDefaultPagingInput
        {
            get 
            { 
                return true; 
            }
        }

        public void Update(IReadOnlyContext context, Definitions definitions)
        {
            // do nothing
        }

        /// <summary>
        /// This screen runs only locally.
        /// </summary>
        public override bool IsAPureLocalScreen
        {
            get { return true; }
        }

        #endregion
         

        /// <summary>
        /// When removed with a lobby parent, the lobby's CallProvie is called.
        /// </summary>
        public override void OnRemoved()
        {
            LobbyScreen lobbyScreen = parent as LobbyScreen;
            if (lobbyScreen != null)
            {
                lobbyScreen.CallProvie();
            }
        }


        /// <summary>
        /// Deletes the file of the save at the current menu index from the saves directory, removes
        /// it from the list, resets the menu selection and clears the delete mark.
        /// </summary>
        public void DeleteSelectedSaveGame()
        {
            SaveGame saveGame = this.savedGames[localGameMenu.itemIndex];
            File.Delete(Path.Combine(SaveGame.SavesDirectory, saveGame.filename));
            this.savedGames.Remove(saveGame);
            // The index resets after removal because the old index may now point at a different
            // save or past the new end.
            localGameMenu.ResetSelectedItemIndex();
            toDelete = null;
        }

        public void Dispose()
        {
            // nothing to do here
        }
    }
}
