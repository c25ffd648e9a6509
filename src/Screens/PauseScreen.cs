/*
 * Draws the pause panel for one local player and runs its interactions: a character card that
 * flips to show stats, the inventory slots, the name and class, the body with level and XP text,
 * and the pause menu. UpdateScreen runs each frame. It exits when the player is gone or no longer
 * paused, turns menu-next presses into card flips, moves the card state machine along through
 * SetCardAnimation and Tick, refreshes cached player data through SelectPlayer, and replaces this
 * screen with the world map, character select or options screen when the pause menu's host
 * changes. DrawScreen uses the same cardState, cardPlayer and idlePlayer fields, so it relies on
 * an update having set cardPlayer first.
 */
using System;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Pixel3D;
using Pixel3D.Animations;
using Pixel3D.Animations.Collision;
using RCRU.Engine;
using RCRU.Engine.Actors;
using RCRU.Engine.Actors.Ambulator;
using RCRU.Engine.Audio;
using RCRU.Engine.Controllers;
using RCRU.Engine.Controls;
using RCRU.Engine.LocalData;
using RCRU.Engine.Story;
using RCRU.Engine.UI;
using RCRU.Engine.UI.Helpers;
using RCRU.Engine.UI.Options;
using RCRU.Exceptions;
using RCRU.Helpers;
using Common;
using Point = Microsoft.Xna.Framework.Point;

namespace RCRU.Screens {
    internal class PauseScreen : LocalScreen {
        /// <summary>
        /// Tag sets used to look up animations in the player's animation set; SetCardAnimation uses
        /// the first four to pick the animation for each card state.
        /// </summary>
        private static readonly TagSet FlipCardTags = new TagSet(Symbols.FlipCard);
        private static readonly TagSet FlipCardReverseTags = new TagSet(Symbols.FlipCard, Symbols.Reverse);
        private static readonly TagSet CardTags = new TagSet(Symbols.Card);
        private static readonly TagSet SelectCardTags = new TagSet(Symbols.SelectCard);
        private static readonly TagSet IdleTags = new TagSet(Symbols.Idle, Symbols.HoldingNothing);
        private readonly int playerIndex;
        private AnimationPlayer background;
        private AnimationPlayer invInactive;
        private AnimationPlayer invActive;
        private AnimationPlayer cardPlayer;
        private AnimationPlayer infoButtonPlayer;
        private AnimationPlayer idlePlayer;
        private AnimationPlayer blankCard;
        /// <summary>
        /// Card cycle: Idle, then Flip, then IdleReverse (stats side), then FlipReverse, then back
        /// to Idle. Selecting also returns to Idle once its animation is done.
        /// </summary>
        private CardState cardState;
        /// <summary>
        /// These display strings are filled only by SelectPlayer, so they show the values from the
        /// last time the player's animation set changed.
        /// </summary>
        private string xpString;
        private string nextXpString;
        private string lvlString;
        /// <summary>
        /// Compared by reference on each update. It starts null, so the first update always calls
        /// SelectPlayer.
        /// </summary>
        private AnimationSet lastPlayerAnimationSet;
        private int level = -1;

        public PauseScreen(int playerIndex, RCRUGame game, UIContext uiContext)
            : base(uiContext, game) {
            this.playerIndex = playerIndex;

            cardState = CardState.Idle;

            var state = game.gameStateManager.GameState;
            bool isArena = state.currentLevelBehaviour.IsArena;

            // The info button and blank card come from the character select definitions. The blank
            // card is the animation shown while the card rests on its reverse side.
            infoButtonPlayer = new AnimationPlayer(uiContext.definitions.characterSelectScreen[new TagSet(Symbols.InfoButton)]);
            blankCard = new AnimationPlayer(uiContext.definitions.characterSelectScreen[new TagSet(Symbols.BlankCard)]);
            // Arena levels use the Arena-tagged background; all other levels use the pause
            // screen's default animation.
            background = new AnimationPlayer(isArena
                                                 ? uiContext.definitions.pauseScreen[new TagSet(Symbols.Arena)]
                                                 : uiContext.definitions.pauseScreen.DefaultAnimation);

            // Frames for the highlighted inventory slot and for the other slots.
            invActive = new AnimationPlayer(uiContext.definitions.hud[new TagSet(Symbols.Inv, Symbols.Active)]);
            invInactive = new AnimationPlayer(uiContext.definitions.hud[new TagSet(Symbols.Inv, Symbols.Inactive)]);
        }

        public override void Reset(GameMenu gameMenu) {
        }

        public override void ExitScreen() {
            // Passes null as the menu music to MusicManager before the base screen exits.
            MusicManager.SetMenuMusic(null, true, false);
            base.ExitScreen();
        }

        protected override void UpdateScreen(GameMenu gameMenu) {
            var state = game.gameStateManager.GameState;
            Character player = localContext.GetPlayerIncludeInactive(playerIndex);
            // Two reasons to close: the player at this index no longer exists, or that player is
            // no longer paused in the local context.
            if (player == null) {
                ExitScreen();
                return;
            }
            if (!localContext.IsPlayerPaused(this.playerIndex)) {
                ExitScreen();
                return;
            }


            var controller = (PlayerController)player.controller;
            // The constructor does not set cardPlayer or idlePlayer, so the first update gives
            // them the card animation. SelectPlayer then replaces idlePlayer with the idle
            // animation in the same update.
            if (cardPlayer.animation == null) {
                cardPlayer = new AnimationPlayer(player.animationSet[CardTags]);
            }
            if (idlePlayer.animation == null) {
                idlePlayer = new AnimationPlayer(player.animationSet[CardTags]);
            }

            PauseMenu controllerPauseMenu = state.GetPauseMenuControlledBy(controller);

            PlayerIndex trigger;

            // Card input is accepted only while this player controls a pause menu that is not
            // showing the moves list or achievements list. DrawScreenContainer applies the same
            // test to the info icon.
            bool canInteract = controllerPauseMenu != null && controllerPauseMenu.gameMenu != null
                                   && !(controllerPauseMenu.gameMenu.host is MovesListMenu)
                                   && !(controllerPauseMenu.gameMenu.host is AchievementsListMenu);
            if (canInteract) {
                bool nextPressed = InputExtensions.IsMenuNext(ScreenManager.currentInput, ScreenManager.lastInput, null, out trigger);
                if (nextPressed) {
                    // In arenas the card never flips; a press only plays the negative navigation
                    // sound.
                    if (!state.currentLevelBehaviour.IsArena) {
                        // A press starts a flip only from a resting side. Presses during Flip,
                        // FlipReverse or Selecting are ignored.
                        switch (cardState) {
                            case CardState.Idle:
                                cardState = CardState.Flip;
                                break;
                            case CardState.IdleReverse:
                                cardState = CardState.FlipReverse;
                                break;
                            default:
                                break;
                        }
                    }
                    else {
                        uiContext.audioPlayer.PlayCueGlobal(CueName.NavNegativeSound);
                    }
                }
            }


            // SetCardAnimation must run before Tick. That way a state change made above starts its
            // new animation now, and the Done checks below refer to the animation of the current
            // state.
            SetCardAnimation(player);
            cardPlayer.Tick();

            // When a transition animation finishes, the card settles on the opposite side: a
            // finished Flip becomes IdleReverse, and a finished FlipReverse becomes Idle.
            switch (cardState) {
                case CardState.Flip:
                    if (cardPlayer.Done) {
                        cardState = CardState.IdleReverse;
                    }
                    break;
                case CardState.FlipReverse:
                    if (cardPlayer.Done) {
                        cardState = CardState.Idle;
                    }
                    break;
                case CardState.Selecting:
                    if (cardPlayer.Done) {
                        cardState = CardState.Idle;
                    }
                    break;
            }

            idlePlayer.Tick();

            // Runs on the first update and whenever the character's animation set changes, for
            // example after a character switch. It rebuilds both animation players and the level
            // and XP text.
            if (!ReferenceEquals(lastPlayerAnimationSet, player.animationSet)) {
                SelectPlayer(player, controller);
            }

            if (controllerPauseMenu != null && controllerPauseMenu.gameMenu != null) {
                // Each handoff needs the matching menu host, no screen of that type already open,
                // and this screen not already exiting. The new screen gets the same game menu
                // through Reset and is added before this screen exits.
                if (!IsExiting && controllerPauseMenu.gameMenu.host is WorldMapMenu && !ScreenManager.HasScreen<WorldMapScreen>()) {
                    WorldMapScreen worldMapScreen = new WorldMapScreen(uiContext, game, this, controllerPauseMenu.gameMenu.host as WorldMapMenu, playerIndex);
                    worldMapScreen.Reset(controllerPauseMenu.gameMenu);
                    ScreenManager.AddScreen(worldMapScreen);
                    ExitScreen();
                }
                if (!IsExiting && controllerPauseMenu.gameMenu.host is CharacterSelectMenu && !ScreenManager.HasScreen<SingleCharacterSelectScreen>()) {
                    SingleCharacterSelectScreen singleCharacterSelectScreen = new SingleCharacterSelectScreen(playerIndex, game, uiContext, controllerPauseMenu.gameMenu.host as CharacterSelectMenu, this);
                    singleCharacterSelectScreen.Reset(controllerPauseMenu.gameMenu);
                    ScreenManager.AddScreen(singleCharacterSelectScreen);
                    ExitScreen();
                }

                if (!IsExiting && controllerPauseMenu.gameMenu.host is OptionsMenu && !ScreenManager.HasScreen<OptionsScreen>()) {
                    OptionsScreen optionsScreen = new OptionsScreen(uiContext, game, this, controllerPauseMenu.gameMenu.host as OptionsMenu, playerIndex);
                    optionsScreen.Reset(controllerPauseMenu.gameMenu);
                    ScreenManager.AddScreen(optionsScreen);
                    ExitScreen();
                }

                bool selectPressed = InputExtensions.IsMenuSelect(ScreenManager.currentInput, ScreenManager.lastInput, null, out trigger);
                bool isMenu = controllerPauseMenu.gameMenu.host is PauseMenu;

                // Saving needs a fresh select press while the pause menu itself is hosting and
                // this entry is selected. It then replaces any queued dialogue with one expiring
                // line: the player's name followed by a random localized saved-game string.
                if (selectPressed && isMenu && controllerPauseMenu.gameMenu.selectedItemIndex == 5 /* Save */) {
                    // SAVE
                    SaveGame.SaveLocally(localContext, state, localContext.Definitions);
                    dialogueManager.Clear();
                    dialogueManager.Add(new Dialogue() {
                        actor = null,
                        addPeriod = true,
                        addQuotes = false,
                        expires = true,
                        ignoreIfLineLastSpoken = false,
                        line = string.Format("{0} {1}", player.Name, uiContext.loc.GetRandomString(Symbols.SavedGame)),
                        name = null,
                        nameIsInLine = false,
                        suffix = null,
                    });
                }
            }
        }

        /// <summary>
        /// Caches the player's animation set so UpdateScreen can detect changes. It restarts the
        /// idle and card players from that set and formats the XP, the XP for the next level and
        /// the level with the invariant culture.
        /// </summary>
        private void SelectPlayer(Character player, PlayerController controller) {
            lastPlayerAnimationSet = player.animationSet;
            AnimationSet animSet = player.animationSet;

            var anim = animSet[new TagSet(Symbols.Idle, Symbols.HoldingNothing)];
            idlePlayer = new AnimationPlayer(anim);

            cardPlayer = new AnimationPlayer(animSet[CardTags]);

            xpString = controller.xp.ToString(CultureInfo.InvariantCulture);
            // The "next" figure is the XP that RPG.GetXpForLevel gives for the level after the
            // current one, not the XP still remaining.
            nextXpString = RPG.GetXpForLevel(controller.Level + 1).ToString(CultureInfo.InvariantCulture);
            level = controller.Level;
            lvlString = controller.Level.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Maps cardState to the animation the card should show. The player is replaced only when
        /// that animation differs from the current one, so each state change restarts the animation
        /// once and plays its sound once, not on every frame.
        /// </summary>
        private void SetCardAnimation(Character player) {
            Animation animation;
            switch (cardState) {
                case CardState.Idle:
                    animation = player.animationSet[CardTags];
                    break;
                case CardState.IdleReverse:
                    animation = blankCard.animation;
                    break;
                case CardState.Flip:
                    animation = player.animationSet[FlipCardTags];
                    break;
                case CardState.FlipReverse:
                    animation = player.animationSet[FlipCardReverseTags];
                    break;
                case CardState.Selecting:
                    animation = player.animationSet[SelectCardTags];
                    break;
                default:
                    // Any cardState value outside the five handled cases throws.
                    throw new ArgumentOutOfRangeException();
            }
            if (cardPlayer.animation != animation) {
                cardPlayer = new AnimationPlayer(animation);
                switch (cardState) {
                    case CardState.Flip:
                        uiContext.audioPlayer.PlayCueGlobal(CueName.CardFlipSound);
                        break;
                    case CardState.FlipReverse:
                        uiContext.audioPlayer.PlayCueGlobal(CueName.CardFlipSound);
                        break;
                    case CardState.Selecting:
                        uiContext.audioPlayer.PlayCueGlobal(CueName.CardSelectSound);
                        break;
                    default:
                        break;
                }
            }
        }

        protected override void DrawScreen(DrawableGameMenu gameMenu) {
            // If the panel could not be drawn because the player is missing or the card is not set
            // up yet, the menu is skipped as well.
            if (DrawScreenContainer()) {
                return;
            }

            if (gameMenu != null) {
                // The menu is drawn here only for the pause menu, the moves list and the
                // achievements list.
                bool isMenu = gameMenu.host is PauseMenu || gameMenu.host is MovesListMenu || gameMenu.host is AchievementsListMenu;
                if (isMenu) {
                    gameMenu.Draw(DrawContext, !IsExiting, true, true);
                }
            }
        }

        /// <summary>
        /// Returns true when drawing stopped early, either because the player is missing or because
        /// cardPlayer has no animation yet. Returns false after the full panel is drawn.
        /// </summary>
        private bool DrawScreenContainer() {
            // The background is drawn before the early returns, so it appears even when nothing
            // else can be drawn.
            Draw(background.CurrentFrame, Position.Zero);

            var player = localContext.GetPlayerIncludeInactive(playerIndex);
            if (player == null) {
                return true;
            }
            var controller = (PlayerController)player.controller;
            if (cardPlayer.animation == null) {
                return true;
            }
            var state = game.gameStateManager.GameState;

            bool isArena = state.currentLevelBehaviour.IsArena;

            // INVENTORY
            if (!isArena) {
                var invCaption = new Position(51, 185, 0);

                DrawText(uiContext.defaultFont,
                         uiContext.loc.GetSingleString(Symbols.Inventory),
                         invCaption);

                var inventorySlots = controller.TotalInventorySlots;
                // Slots run left to right, 11 pixels apart, starting at x 51. For example, slot 2
                // sits at x 73, y 161.
                for (var i = 0; i < inventorySlots; i++) {
                    int x = 51 + i * 11;
                    int y = 161;
                    var position = new Position(x, y, 0);

                    // Each slot gets a backing square scaled to 9×9 at y+10, drawn under the slot
                    // frame.
                    DrawContext.DrawPixel(new Position(x, y + 10, 0).ToDisplay,
                                          NESColors.MidnightGreen,
                                          0.0f,
                                          Vector2.Zero,
                                          new Vector2(9));

                    // When all of the player's characters are dead, every slot uses the inactive
                    // frame. Otherwise only the slot at controller.itemIndex uses the active
                    // frame.
                    Draw(player.AllDead ? invInactive.CurrentFrame : i == controller.itemIndex ? invActive.CurrentFrame : invInactive.CurrentFrame, position);

                    var invItem = controller.GetInventoryItem(state.definitions, i);
                    if (invItem != null) {
                        var tagSet = new TagSet(invItem.itemTag, Symbols.Small);
                        var itemAnim = state.definitions.food[tagSet];
                        Sprite sprite;
                        // The item icon is the first frame of the small food animation for the
                        // item's tag. It is shifted right by half the sprite width plus one, and
                        // up one: a 7-pixel-wide sprite moves (int)3.5 + 1 = 4 pixels. The icon is
                        // skipped if the sprite cannot be resolved.
                        if (itemAnim.Frames[0].layers[0].spriteRef.ResolveBestEffort(out sprite)) {
                            Position itemPosition = position;
                            itemPosition.X += (int)(sprite.Width / 2f) + 1;
                            itemPosition.Y += 1;
                            Draw(itemAnim.Frames[0], itemPosition);
                        }
                    }
                }
            }

            // NAME
            var namePoint = new Position(-36, 185, 0);
            DrawText(uiContext.defaultFont,
                     player.Name,
                     namePoint);

            string classString = uiContext.loc.GetSingleString(game.definitions.GetCharacterClassTags(player.Type));
            // The class text goes 12 units lower on Y than the name.
            namePoint.Y -= 12;
            DrawText(uiContext.defaultFont,
                     classString,
                     namePoint, NESColors.Jasmine);

            // CARD
            var cardPosition = new Position(-130, 58, 0);
            Draw(cardPlayer.CurrentFrame, cardPosition);

            // Stats are drawn only while the reverse side faces out: in IdleReverse, on the last
            // frame of Flip, and on the first frame of FlipReverse. They are never drawn in
            // arenas.
            bool showCardStatsArea = false;
            switch (cardState) {
                case CardState.IdleReverse:
                    showCardStatsArea = true;
                    break;
                case CardState.Flip:
                    if (cardPlayer.OnLastFrame) {
                        showCardStatsArea = true;
                    }
                    break;
                case CardState.FlipReverse:
                    if (cardPlayer.frame == 0) {
                        showCardStatsArea = true;
                    }
                    break;
            }
            if (showCardStatsArea && !isArena) {
                var caption = new Position(cardPosition.X - 39, cardPosition.Y + 126, 0);
                var baseValue = new Position(-127, -184, 0);

                CardDrawer.DrawCardStats(DrawContext,
                                         cardPosition,
                                         player,
                                         caption,
                                         baseValue);
            }

            if (!isArena) {
                var cardMenu = state.GetPauseMenuControlledBy(controller);
                bool canInteract = cardMenu != null && cardMenu.gameMenu != null
                                       && !(cardMenu.gameMenu.host is MovesListMenu)
                                       && !(cardMenu.gameMenu.host is AchievementsListMenu);
                if (canInteract) {
                    // The info icon is the mirror of the stats rule. It shows while the front side
                    // faces out: in Idle, on the first frame of Flip, and on the last frame of
                    // FlipReverse.
                    bool showInteractIcon = false;
                    switch (cardState) {
                        case CardState.Idle:
                            showInteractIcon = true;
                            break;
                        case CardState.Flip:
                            if (cardPlayer.frame == 0) {
                                showInteractIcon = true;
                            }
                            break;
                        case CardState.FlipReverse:
                            if (cardPlayer.OnLastFrame) {
                                showInteractIcon = true;
                            }
                            break;
                    }

                    if (showInteractIcon) {
                        infoButtonPlayer.CurrentFrame.Draw(DrawContext,
                                                           new Position(cardPosition.X + 37, cardPosition.Y + 115, 0));
                    }
                }
            }

            // BODY
            var playerPosition = new Position(-64, 153, 0);

            // A living character is drawn as the centred fake idle while paused-stunned or idle.
            // In network games it otherwise uses its live animation frame. In local games nothing
            // is drawn in other states.
            if (!player.AllDead) {
                if (localContext.IsNetworkGame) {
                    if (player.CurrentState is Character.PauseStunnedState || player.CurrentState is IdleState) {
                        DrawFakeIdle(playerPosition);
                    }
                    else {
                        Draw(player.currentAnimation.CurrentFrame, playerPosition);
                    }
                }
                else {
                    if (player.CurrentState is Character.PauseStunnedState || player.CurrentState is IdleState) {
                        DrawFakeIdle(playerPosition);
                    }
                }
            }
            else {
                // When all of the player's characters are dead, the first tombstone frame is drawn
                // in place of the body.
                Draw(DrawContext.definitions.tombstone.DefaultAnimation.Frames[0], playerPosition);
            }

            if (!isArena) {
                string levelCaption = uiContext.loc.GetSingleString(Symbols.LevelAbbr);
                var levelCaptionWidth = (int)uiContext.defaultFont.MeasureString(levelCaption).X + 1;
                var levelWidth = (int)uiContext.defaultFont.MeasureString(lvlString).X;
                var captionAndStatWidth = levelCaptionWidth + levelWidth;

                // Every stat text below is centred on x −64 but clamped so it never starts left of
                // −84. Width 30 gives −79, and width 50 would give −89 but is clamped to −84.
                var startX = Math.Max(-84, -64 - captionAndStatWidth / 2);
                var levelPosition = new Position(startX, 153, 0);
                DrawText(uiContext.defaultFont, levelCaption, levelPosition);
                // The value is drawn after the caption's measured width plus one, and then two
                // more units.
                levelPosition.X += levelCaptionWidth + 2;

                DrawText(uiContext.defaultFont, lvlString, levelPosition);

                string xpCaption = uiContext.loc.GetSingleString(Symbols.Next);
                var xpCaptionWidth = (int)uiContext.defaultFont.MeasureString(xpCaption).X;
                var xpCaptionX = Math.Max(-84, -64 - xpCaptionWidth / 2);
                DrawText(uiContext.defaultFont, xpCaption, new Position(xpCaptionX, 116, 0));

                string levelCapt = uiContext.loc.GetSingleString(Symbols.Level);
                var levelCaptWidth = (int)uiContext.defaultFont.MeasureString(levelCapt).X;
                var startLevX = Math.Max(-84, -64 - levelCaptWidth / 2);
                DrawText(uiContext.defaultFont, levelCapt, new Position(startLevX, 104, 0));

                var xpString = this.xpString;
                var xpWidth = (int)uiContext.defaultFont.MeasureString(xpString).X;
                var xpX = Math.Max(-84, -64 - xpWidth / 2);
                DrawText(uiContext.defaultFont, xpString, new Position(xpX, 91, 0));

                var toNextLevel = nextXpString;
                var toNextLevelWidth = (int)uiContext.defaultFont.MeasureString(toNextLevel).X;
                var toNextLevelX = Math.Max(-84, -64 - toNextLevelWidth / 2);
                DrawText(uiContext.defaultFont, toNextLevel, new Position(toNextLevelX, 69, 0));
            }

            return false;
        }

        /// <summary>
        /// Centres the idle animation's cached bounds horizontally on playerPosition. Bounds
        /// starting at x 0 with width 20 give dx = −10; bounds starting at −10 with width 20 give
        /// dx = 0.
        /// </summary>
        private void DrawFakeIdle(Pixel3D.Position playerPosition) {
            Bounds bounds = idlePlayer.animation.cachedBounds;
            int dx = -(bounds.startX + bounds.Width / 2);
            Draw(idlePlayer.CurrentFrame, playerPosition + new Position(dx, 0, 0));
        }
    }
}
