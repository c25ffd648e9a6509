/*
 * Draws the in-game heads-up display over the play field and reads, but does not change, the
 * shared game state. It draws a status box for each of the four top-bar slots, a top-right clock,
 * wanted badge or countdown, arena captions, the coach caption, and the bottom-bar dialogue or
 * wanted news ticker. UpdateScreen runs once per update and must come before HandleInput, which
 * reuses the player list it caches. UpdateScreen also opens the pause screen and advances the
 * caption animations that DrawScreen later draws. In local play, empty slots run a drop-in
 * character picker: SetDropInSource, UpdateDropIns and DrawDropIn share its per-slot selection
 * array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Pixel3D;
using Pixel3D.Animations;
using RCRU.Engine;
using RCRU.Engine.Actors;
using RCRU.Engine.Actors.Bosses;
using RCRU.Engine.Story;
using RCRU.Engine.Controllers;
using RCRU.Engine.Unlocks;
using RCRU.Helpers;
using Common;
using RCRU.Engine.UI;
using RCRU.Engine.UI.Helpers;
using RCRU.Engine.LevelBehaviours;
using fwd.rollback;
using fwd.p2p;
using XNARectangle = Microsoft.Xna.Framework.Rectangle;

namespace RCRU.Screens
{
    /**
   * Displays the game's heads-up display.
   */
    public class HUD : LocalScreen
    {
        #region Filter Runtime Info
        /// <summary>
        /// Nine fatigue pip players, one per pip position. DrawPlayerBox draws pip i with
        /// fatiguePips[i], and index i was built from digit symbol D(i+1).
        /// </summary>
        private readonly AnimationPlayer[] fatiguePips = new AnimationPlayer[9];
        /// <summary>
        /// Clock hands are indexed by hours % 8 and minutes % 8 in DrawGameClock. comboNumbers is
        /// indexed directly by a decimal digit, 0 to 9.
        /// </summary>
        private readonly AnimationPlayer[] bigHands = new AnimationPlayer[8], littleHands = new AnimationPlayer[8], comboNumbers = new AnimationPlayer[10];
        /// <summary>
        /// A second drawer kept apart from the inherited dialogueDrawer. It types out
        /// gameState.tickerDialogue, is cleared by WantedTick and is drawn inside a scroll box by
        /// DrawWantedTicker.
        /// </summary>
        private readonly DialogueDrawer tickerDialogueDrawer;
        /// <summary>
        /// The "First" variants are drawn only at the leftmost position of each meter. The plain
        /// players fill every later position, two pixels apart.
        /// </summary>
        private readonly AnimationPlayer stamina, staminaFirst, special, specialFirst, willpower, willpowerFirst;
        private readonly AnimationPlayer invInactive, invActive;
        private readonly AnimationPlayer day, night;
        private readonly AnimationPlayer comboHit;
        /// <summary>
        /// Per-slot combo state, indexed 0 to 3. lastComboHits holds the count to show, and
        /// comboDisplayTicks counts down the 90-update window during which DrawPlayerBox shows it.
        /// </summary>
        private readonly byte[] lastComboHits = new byte[4], comboDisplayTicks = new byte[4];
        /// <summary>
        /// Each slot's paused state from the previous update. UpdateScreen compares against it so
        /// that a pause screen opens only on the update a pause begins.
        /// </summary>
        public readonly bool[] playerPaused = new bool[4];
        /// <summary>
        /// The last downed flags copied from the game state. CoachTick compares against them to
        /// restart the coach caption when a player newly goes down.
        /// </summary>
        private readonly bool[] playerDowned = new bool[4];
        private AnimationPlayer newsTickerIdle, newsTickerLeft, newsTickerRight;
        /// <summary>
        /// Arena caption animations. win, wins, getReady, fight and suddenDeath are loaded into the
        /// arena billboard, while _1P to _4P and "and" are drawn from frame 0 only.
        /// </summary>
        private Animation win, wins, and, getReady, fight, suddenDeath, _1P, _2P, _3P, _4P;
        private Animation wantedWarning, wantedLevel1, wantedLevel2, wantedLevel3, wantedLevel4;
        private AnimationPlayer coach;
        /// <summary>
        /// Cached by UpdateScreen on every update and read again by HandleInput, so HandleInput
        /// sees the players from the latest update.
        /// </summary>
        private EnumerablePlayers allPlayers;
        /// <summary>
        /// Built by ArenaTick and read by DrawArena. Its billboard field carries the animation that
        /// is playing across updates.
        /// </summary>
        private ArenaDrawInfo arenaDrawInfo;
        private UnlockCollection dropInSource;
        /// <summary>
        /// Random source that GetRandomAvailable uses when a drop-in selection opens or has to be
        /// replaced.
        /// </summary>
        private XorShift dropInRandom = new XorShift();
        /// <summary>
        /// Per-slot drop-in choice. A default value is an empty selection, which is what
        /// Array.Clear and new SelectedCharacter() restore.
        /// </summary>
        private readonly SelectedCharacter[] dropInSelection = new SelectedCharacter[4];
        /// <summary>
        /// Tag sets for the portrait lookup: HeadTags is looked up in the character's own animation
        /// set, and DeadHeadTags in the HUD definitions once the player is all dead.
        /// </summary>
        private static readonly Pixel3D.TagSet HeadTags = new Pixel3D.TagSet(Symbols.Head);
        private static readonly Pixel3D.TagSet DeadHeadTags = new Pixel3D.TagSet(Symbols.Head, Symbols.Defeated);
        #endregion
        #region Constructor
        /**
        * Builds a HUD instance for the provided context and game reference.
        */
        public HUD(UIContext uiContext, RCRUGame game) : base(uiContext, game)
        {
            // Config.
            this.IsPopup = true;
            this.IsHUD = true;

            // Fatigue pips.
            fatiguePips[0] = uiContext.definitions.hud.ToAnimationPlayer(Symbols.Energy, Symbols.D1);
            // Pip index i uses digit symbol D(i+1), so position 0 shows the D1 animation and
            // position 8 shows D9.
            fatiguePips[1] = uiContext.definitions.hud.ToAnimationPlayer(Symbols.Energy, Symbols.D2);
            fatiguePips[2] = uiContext.definitions.hud.ToAnimationPlayer(Symbols.Energy, Symbols.D3);
            fatiguePips[3] = uiContext.definitions.hud.ToAnimationPlayer(Symbols.Energy, Symbols.D4);
            fatiguePips[4] = uiContext.definitions.hud.ToAnimationPlayer(Symbols.Energy, Symbols.D5);
            fatiguePips[5] = uiContext.definitions.hud.ToAnimationPlayer(Symbols.Energy, Symbols.D6);
            fatiguePips[6] = uiContext.definitions.hud.ToAnimationPlayer(Symbols.Energy, Symbols.D7);
            fatiguePips[7] = uiContext.definitions.hud.ToAnimationPlayer(Symbols.Energy, Symbols.D8);
            fatiguePips[8] = uiContext.definitions.hud.ToAnimationPlayer(Symbols.Energy, Symbols.D9);

            // Combo
            comboHit = uiContext.definitions.hud.ToAnimationPlayer("combo", "hit");
            // Digit value d maps to symbol Dd, so a digit can index this array directly when the
            // combo count is drawn.
            comboNumbers[0] = uiContext.definitions.hud.ToAnimationPlayer("combo", Symbols.D0);
            comboNumbers[1] = uiContext.definitions.hud.ToAnimationPlayer("combo", Symbols.D1);
            comboNumbers[2] = uiContext.definitions.hud.ToAnimationPlayer("combo", Symbols.D2);
            comboNumbers[3] = uiContext.definitions.hud.ToAnimationPlayer("combo", Symbols.D3);
            comboNumbers[4] = uiContext.definitions.hud.ToAnimationPlayer("combo", Symbols.D4);
            comboNumbers[5] = uiContext.definitions.hud.ToAnimationPlayer("combo", Symbols.D5);
            comboNumbers[6] = uiContext.definitions.hud.ToAnimationPlayer("combo", Symbols.D6);
            comboNumbers[7] = uiContext.definitions.hud.ToAnimationPlayer("combo", Symbols.D7);
            comboNumbers[8] = uiContext.definitions.hud.ToAnimationPlayer("combo", Symbols.D8);
            comboNumbers[9] = uiContext.definitions.hud.ToAnimationPlayer("combo", Symbols.D9);

            // Pips.
            stamina = uiContext.definitions.hud.ToAnimationPlayer("pip", "stamina");
            special = uiContext.definitions.hud.ToAnimationPlayer("pip", "special");
            willpower = uiContext.definitions.hud.ToAnimationPlayer("pip", "willpower");
            // First-position variants of the three meters, looked up with an extra "first" tag.
            specialFirst = uiContext.definitions.hud.ToAnimationPlayer("pip", "special", "first");
            staminaFirst = uiContext.definitions.hud.ToAnimationPlayer("pip", "stamina", "first");
            willpowerFirst = uiContext.definitions.hud.ToAnimationPlayer("pip", "willpower", "first");

            // Inventory slots.
            invInactive = uiContext.definitions.hud.ToAnimationPlayer(Symbols.Inv, "inactive");
            invActive = uiContext.definitions.hud.ToAnimationPlayer(Symbols.Inv, "active");

            // Clock.
            day = uiContext.definitions.hud.ToAnimationPlayer("clock", "day");
            night = uiContext.definitions.hud.ToAnimationPlayer("clock", "night");
            bigHands[0] = uiContext.definitions.hud.ToAnimationPlayer(Symbols.BigHand, Symbols.D0);
            bigHands[1] = uiContext.definitions.hud.ToAnimationPlayer(Symbols.BigHand, Symbols.D1);
            bigHands[2] = uiContext.definitions.hud.ToAnimationPlayer(Symbols.BigHand, Symbols.D2);
            bigHands[3] = uiContext.definitions.hud.ToAnimationPlayer(Symbols.BigHand, Symbols.D3);
            bigHands[4] = uiContext.definitions.hud.ToAnimationPlayer(Symbols.BigHand, Symbols.D4);
            bigHands[5] = uiContext.definitions.hud.ToAnimationPlayer(Symbols.BigHand, Symbols.D5);
            bigHands[6] = uiContext.definitions.hud.ToAnimationPlayer(Symbols.BigHand, Symbols.D6);
            bigHands[7] = uiContext.definitions.hud.ToAnimationPlayer(Symbols.BigHand, Symbols.D7);
            // Each hand player is ticked once here and never again in this class, so the frame
            // drawn is whichever one is current after this single tick.
            bigHands[0].Tick();
            bigHands[1].Tick();
            bigHands[2].Tick();
            bigHands[3].Tick();
            bigHands[4].Tick();
            bigHands[5].Tick();
            bigHands[6].Tick();
            bigHands[7].Tick();
            littleHands[0] = uiContext.definitions.hud.ToAnimationPlayer(Symbols.LittleHand, Symbols.D0);
            littleHands[1] = uiContext.definitions.hud.ToAnimationPlayer(Symbols.LittleHand, Symbols.D1);
            littleHands[2] = uiContext.definitions.hud.ToAnimationPlayer(Symbols.LittleHand, Symbols.D2);
            littleHands[3] = uiContext.definitions.hud.ToAnimationPlayer(Symbols.LittleHand, Symbols.D3);
            littleHands[4] = uiContext.definitions.hud.ToAnimationPlayer(Symbols.LittleHand, Symbols.D4);
            littleHands[5] = uiContext.definitions.hud.ToAnimationPlayer(Symbols.LittleHand, Symbols.D5);
            littleHands[6] = uiContext.definitions.hud.ToAnimationPlayer(Symbols.LittleHand, Symbols.D6);
            littleHands[7] = uiContext.definitions.hud.ToAnimationPlayer(Symbols.LittleHand, Symbols.D7);
            littleHands[0].Tick();
            littleHands[1].Tick();
            littleHands[2].Tick();
            littleHands[3].Tick();
            littleHands[4].Tick();
            littleHands[5].Tick();
            littleHands[6].Tick();
            littleHands[7].Tick();

            // Bottom bar.
            tickerDialogueDrawer = new DialogueDrawer();
            // Pieces of the news ticker. The left and right players are tiled one pixel column at
            // a time across the bottom bar in DrawWantedTicker.
            newsTickerIdle = uiContext.definitions.hud.ToAnimationPlayer(Symbols.NewsTicker, Symbols.Idle);
            newsTickerLeft = uiContext.definitions.hud.ToAnimationPlayer(Symbols.NewsTicker, Symbols.Left);
            newsTickerRight = uiContext.definitions.hud.ToAnimationPlayer(Symbols.NewsTicker, Symbols.Right);
            // The wanted graphics are kept as plain animations. DrawWantedBadge draws only their
            // first frame, so they never animate here.
            wantedWarning = uiContext.definitions.hud[new Pixel3D.TagSet(Symbols.WantedWarning)];
            wantedLevel1 = uiContext.definitions.hud[new Pixel3D.TagSet(Symbols.Wanted, Symbols.One)];
            wantedLevel2 = uiContext.definitions.hud[new Pixel3D.TagSet(Symbols.Wanted, Symbols.Two)];
            wantedLevel3 = uiContext.definitions.hud[new Pixel3D.TagSet(Symbols.Wanted, Symbols.Three)];
            wantedLevel4 = uiContext.definitions.hud[new Pixel3D.TagSet(Symbols.Wanted, Symbols.Four)];

            // Coach caption.
            coach = uiContext.definitions.hud.ToAnimationPlayerSingleTag(Symbols.GetUp);

            // Start at the last frame so the caption stays hidden.
            coach.frame = coach.animation.FrameCount - 1;
            // With tick equal to the final frame's delay, the player sits at the end of its last
            // frame. DrawScreen draws the caption only while coach.Done is false, and CoachTick
            // rewinds it to frame 0, tick 0.
            coach.tick = coach.animation.Frames[coach.frame].delay;

            // Arena caption.
            win = uiContext.definitions.hud[Symbols.Win];
            wins = uiContext.definitions.hud[Symbols.Wins];
            and = uiContext.definitions.hud[Symbols.And];
            getReady = uiContext.definitions.hud[Symbols.GetReady];
            fight = uiContext.definitions.hud[Symbols.Fight];
            suddenDeath = uiContext.definitions.hud[Symbols.SuddenDeath];
            _1P = uiContext.definitions.hud[Symbols._1P];
            _2P = uiContext.definitions.hud[Symbols._2P];
            _3P = uiContext.definitions.hud[Symbols._3P];
            _4P = uiContext.definitions.hud[Symbols._4P];
        }
        #endregion
        #region UpdateScreen
        /**
         * Called during the update step of the screen.
         * 
         * Implements screen update logic.
         */
        protected override void UpdateScreen(GameMenu gameMenu)
        {
            // Get state.
            var gameState = this.game.gameStateManager.GameState;

            // Get players.
            allPlayers = this.localContext.GetAllPlayers(true);

            //
            // Scan for presses of pause button 
            //
            PeerInfo pi = null;
            // The local peer info is fetched only for network games. It is read only inside the
            // IsNetworkGame branch further down, so it stays null in local play without harm.
            if (this.game.IsNetworkGame)
            {
                pi = this.game.network.LocalPeerInfo;
            }
            // Slots 0 to 3 map to players 1 to 4. Empty slots are skipped, so their combo and
            // pause state stay as they were.
            for (int i = 0; i < 4; i++)
            {
                var actor = this.allPlayers[i];
                if (actor != null)
                {
                    // Combo display ticks
                    var controller = (PlayerController)actor.controller;
                    // Any combo of 2 or more hits restarts the 90-update window and stores the
                    // count, so the window keeps renewing while the combo grows. For example, a
                    // counter of 5 sets the window to 90 and this same update lowers it to 89.
                    // Once the counter drops below 2, the last count stays on screen for the rest
                    // of the window.
                    byte comboHits = controller.comboHitCounter;
                    if (comboHits >= 2)
                    {
                        this.comboDisplayTicks[i] = 90;
                        this.lastComboHits[i] = comboHits;
                    }
                    if (this.comboDisplayTicks[i] > 0)
                    {
                        this.comboDisplayTicks[i]--;
                    }

                    // Pause
                    var lastPause = this.playerPaused[i];
                    // A slot counts as paused only when a pause menu controlled by this player's
                    // controller exists and has a game menu attached.
                    PauseMenu pauseMenu = gameState.GetPauseMenuControlledBy((PlayerController)actor.controller);
                    this.playerPaused[i] =
                        pauseMenu != null &&
                        pauseMenu.gameMenu != null;
                    // Acts only on the update where pause turns on.
                    if (this.playerPaused[i] && !lastPause)
                    {
                        if (game.IsNetworkGame)
                        {
                            // In a network game, a pause screen opens only for slots assigned to
                            // this peer. For example, if slot 2 lacks the Player3 flag, continue
                            // skips to the next slot. playerPaused is already updated, so that
                            // edge is spent and does not fire again later.
                            var ia = pi.InputAssignment;
                            switch (i)
                            {
                                case 0:
                                    if (!ia.HasFlag(InputAssignment.Player1))
                                    {
                                        continue;
                                    }
                                    break;
                                case 1:
                                    if (!ia.HasFlag(InputAssignment.Player2))
                                    {
                                        continue;
                                    }
                                    break;
                                case 2:
                                    if (!ia.HasFlag(InputAssignment.Player3))
                                    {
                                        continue;
                                    }
                                    break;
                                case 3:
                                    if (!ia.HasFlag(InputAssignment.Player4))
                                    {
                                        continue;
                                    }
                                    break;
                            }

                        }
                        // Only one pause screen can exist at a time. The slot index serves both as
                        // the pause screen's owner and as the PlayerIndex it is added under.
                        if (!ScreenManager.HasScreen<PauseScreen>())
                        {
                            var pauseScreen = new PauseScreen(i, this.game, this.uiContext);
                            this.ScreenManager.AddScreen(pauseScreen, (PlayerIndex)i);
                            this.uiContext.audioPlayer.PlayCueGlobal(CueName.NavPositiveSound, null);
                        }
                    }
                }
            }

            //
            // Tick other stuff
            //
            this.WantedTick();
            this.CoachTick();
            this.ArenaTick();
            base.UpdateScreen(gameMenu);
        }

        /**
         * Keep the bottom bar's wanted ticker in sync.
         */
        private void WantedTick()
        {
            var gameState = this.game.gameStateManager.GameState;
            // The ticker drawer is reset whenever wantedFor differs from lastWantedFor. Nothing
            // here writes lastWantedFor, so the clear repeats on every update while they differ. A
            // null storyProgress skips the check.
            if (gameState.storyProgress != null && gameState.storyProgress.wantedFor !=  gameState.lastWantedFor)
            {
                this.tickerDialogueDrawer.Clear();
            }
        }

        /**
         * Keep the bottom bar's coach caption in sync.
        */
        private void CoachTick()
        {
            var gameState = this.game.gameStateManager.GameState;
            // While disabled, both the downed flags and the caption are frozen. A player who went
            // down in the meantime and is still down therefore shows as newly downed on the first
            // enabled update and restarts the caption.
            if (!gameState.coachShouldTrigger)
            {
                return;
            }

            // Trigger caption on downing.
            for (int i = 0; i < 4; i++)
            {
                bool last = this.playerDowned[i];
                this.playerDowned[i] = gameState.playerDowned[i];
                // A rising edge on any slot rewinds the caption to its start, which makes
                // coach.Done false so DrawScreen shows it again.
                if (playerDowned[i] && !last)
                {
                    coach.frame = 0;
                    coach.tick = 0;
                }
            }

            // Tick.
            this.coach.Tick();
            // A frame's sound cue plays only on updates where the tick counter reads 0 after
            // ticking. Frames with a blank or whitespace cue stay silent.
            if (coach.tick == 0 && !string.IsNullOrWhiteSpace(this.coach.CurrentFrame.cue))
            {
                this.uiContext.audioPlayer.PlayCueGlobal(this.coach.CurrentFrame.cue, null);
            }
        }

        /**
         * Keep the arena caption in sync.
         */
        private void ArenaTick()
        {
            var gameState = this.game.gameStateManager.GameState;
            // Only arena levels change the billboard. Scenario step 1 shows get ready, 2 shows
            // fight, 3 shows the winners and 4 shows sudden death; any other step leaves the
            // billboard as it was.
            if (gameState.currentLevel.IsDefinedAsAnArena)
            {
                if (gameState.currentLevelBehaviour.currentScenarioStep == 1)
                {
                    // Steps 1 and 2 set the animation on every update through SetWithoutRestart.
                    // Steps 3 and 4 instead compare the animation themselves and rewind only when
                    // it changes.
                    this.arenaDrawInfo.billboard.SetWithoutRestart(this.getReady);
                }
                else if (gameState.currentLevelBehaviour.currentScenarioStep == 2)
                {
                    this.arenaDrawInfo.billboard.SetWithoutRestart(this.fight);
                }
                else if (gameState.currentLevelBehaviour.currentScenarioStep == 3)
                {
                    // Gather winners
                    // This will happen each tick during the victory delay, which could be as short as one second
                    // The impact on performance is negligible
                    var player = arenaDrawInfo.billboard;
                    this.arenaDrawInfo = new ArenaDrawInfo();
                    this.arenaDrawInfo.billboard = player;
                    ArenaState arenaState = gameState.currentLevelBehaviour.arenaState;
                    foreach (Actor k in gameState.actors)
                    {
                        Character ch = k as Character;
                        if (ch != null && (ch.IsPlayer || ch.cpuPlayerIndex != -1))
                        {
                            // Humans take their index from their controller and CPU fighters from
                            // cpuPlayerIndex, which the check above guarantees is not -1. That
                            // index selects the team in arenaState.teamIndices.
                            sbyte playerIndex = ch.IsPlayer ? (sbyte)((PlayerController)ch.controller).playerIndex : ch.cpuPlayerIndex;
                            byte chTeamIndex = arenaState.teamIndices[playerIndex];
                            // Only indices 0 to 3 set a slot flag and add to the count. For
                            // example, players 1 and 3 on the winning team give _1p and _3p, with
                            // playersThatWon equal to 2.
                            if (chTeamIndex == arenaState.winningTeamIndex)
                            {
                                switch (playerIndex)
                                {
                                    case 0:
                                        this.arenaDrawInfo._1p = true;
                                        this.arenaDrawInfo.playersThatWon++;
                                        break;
                                    case 1:
                                        this.arenaDrawInfo._2p = true;
                                        this.arenaDrawInfo.playersThatWon++;
                                        break;
                                    case 2:
                                        this.arenaDrawInfo._3p = true;
                                        this.arenaDrawInfo.playersThatWon++;
                                        break;
                                    case 3:
                                        this.arenaDrawInfo._4p = true;
                                        this.arenaDrawInfo.playersThatWon++;
                                        break;
                                }
                            }
                        }
                    }

                    // Set animation
                    if (this.arenaDrawInfo.playersThatWon > 1)
                    {
                        if (this.arenaDrawInfo.billboard.animation != this.win)
                        {
                            this.arenaDrawInfo.billboard.SetWithoutRestart(this.win);
                            this.arenaDrawInfo.billboard.tick = 0;
                            this.arenaDrawInfo.billboard.frame = 0;
                        }
                    }
                    else
                    {
                        if (this.arenaDrawInfo.billboard.animation != this.wins)
                        {
                            this.arenaDrawInfo.billboard.SetWithoutRestart(this.wins);
                            this.arenaDrawInfo.billboard.tick = 0;
                            this.arenaDrawInfo.billboard.frame = 0;
                        }
                    }                         
                }
                else if (gameState.currentLevelBehaviour.currentScenarioStep == 4)
                {
                    // Sudden death follows the same rule: the animation is set and rewound once,
                    // then left to play.
                    if (this.arenaDrawInfo.billboard.animation != this.suddenDeath)
                    {
                        this.arenaDrawInfo.billboard.SetWithoutRestart(this.suddenDeath);
                        this.arenaDrawInfo.billboard.tick = 0;
                        this.arenaDrawInfo.billboard.frame = 0;
                    }
                }
            }
            // This runs for every level type, so a billboard set during an arena keeps ticking
            // afterwards. Unlike the coach caption, the cue is checked before ticking, so it plays
            // for the frame that is current at the start of the update.
            if (this.arenaDrawInfo.billboard.animation != null)
            {
                // Trigger cue
                if (this.arenaDrawInfo.billboard.tick == 0 &&
                    !string.IsNullOrWhiteSpace(this.arenaDrawInfo.billboard.CurrentFrame.cue))
                {
                    this.uiContext.audioPlayer.PlayCueGlobal(this.arenaDrawInfo.billboard.CurrentFrame.cue, null);
                }

                // Tick
                this.arenaDrawInfo.billboard.Tick();
            }
        }
        #endregion
        #region DrawScreen
        /**
         * Used to determine if drawing should be stopped whilst something pops over the HUD.
         */
        public bool DrawingSuppressed
        {
            get
            {
                // Drawing stops while this screen's manager holds any child screen, such as the
                // pause screen, or while the level behaviour is full-screen. UpdateDropIns also
                // uses this to ignore input.
                return
                    this.ScreenManager.Count > 0 || this.game.gameStateManager.GameState.currentLevelBehaviour is IAmFullScreen;
            }
        }

        /**
         * Draws the HUD for the current game's state.
         */
        protected override void DrawScreen(DrawableGameMenu gameMenu)
        {
            // Get state.
            var gameState = this.game.gameStateManager.GameState;

            // Comms.
            if (DrawingSuppressed)
            {
                // Returning here also skips base.DrawScreen, so nothing of the HUD is drawn while
                // suppressed.
                return;
            }

            // Players.
            var players = gameState.GetAllPlayers(true);
            // Each slot shows one of three things: a human player's box, a CPU arena player's box,
            // or the drop-in prompt. The player list is read fresh from the game state rather than
            // from the cached allPlayers.
            for (int i = 0; i < 4; i++)
            {
                var player = players[i];
                if (player != null)
                {
                    this.DrawPlayerBox(i, player);
                }
                else
                {
                    // Check for existing CPU player in a special match.
                    if (!dropInSelection[i].Valid && gameState.currentLevelBehaviour.IsArena)
                    {
                        player = gameState.currentLevelBehaviour.arenaState.GetCpuPlayer(gameState, i);
                        if (player != null)
                        {
                            DrawPlayerBox(i, player);
                        }
                        else
                        {
                            DrawDropIn(i);
                        }
                    }
                    else
                    {
                        DrawDropIn(i);
                    }
                }
            }

            // Draws.  
            this.DrawTopRightControl(gameState);
            if (!this.coach.Done)
            {
                // The coach caption sits at x 145 on the top edge of the bottom bar. Display
                // bounds Y values are negated to get draw coordinates, here and throughout the
                // class.
                this.Draw(this.coach.CurrentFrame, new Position(145, -this.DrawContext.Camera.BottomBarDisplayBounds.Top));
            }
            // DrawArena reads the arenaDrawInfo that ArenaTick built during the last update.
            this.DrawArena(this.DrawContext, gameState);

            base.DrawScreen(gameMenu);
        }
        #endregion
        #region Draw HUD parts
        /**
         * Draws the top right control.
         */
        private void DrawTopRightControl(RCRUGameState readOnlyGameState)
        {
            // The level drawn can differ from storyProgress.wantedLevel, either by being forced to
            // Four or by blinking one step lower.
            WantedLevel wantedLevelToDraw;
            // Blink from level 4 instead of 0, if the special condition is met
            if (readOnlyGameState.storyProgress.aboboBrokeThroughEmptyClassroom && !readOnlyGameState.storyProgress.arrivedAtAutoShopInsideInAct1)
            {
                // When these two story flags hold, the badge shows Four regardless of the real
                // level. The badge still appears only if the real level is not Clear.
                wantedLevelToDraw = WantedLevel.Four;
            }
            else
            {
                wantedLevelToDraw = readOnlyGameState.storyProgress.wantedLevel;

                // Blink the indicator from lvl4 to lvl3 if the players are running from cops
                int hiddenCounter = 0;
                // Counts players in the hiding state. If the list is empty, 0 equals ps.Count, so
                // the blink condition below can hold with no players.
                EnumerablePlayers ps = readOnlyGameState.GetAllPlayers(false);
                foreach (Character player in ps)
                {
                    if (player.CurrentState is Character.HidingState)
                    {
                        hiddenCounter += 1;
                    }
                }
                // With all players hiding, a level above Clear and hidingTicks above 0, the drawn
                // level drops one step for 11 of every 30 ticks. For example, hidingTicks 23 gives
                // (21) % 30 = 21, which is above 18, so it drops; hidingTicks 10 gives 8, so it
                // does not. hidingTicks 1 gives -1 under C#'s signed remainder and never blinks.
                if (wantedLevelToDraw > WantedLevel.Clear && hiddenCounter == ps.Count && readOnlyGameState.currentLevelBehaviour.hidingTicks > 0 &&
                    ((readOnlyGameState.currentLevelBehaviour.hidingTicks - 2) % 30) > 18)
                {
                    // Steps down one in the enum's numeric order.
                    wantedLevelToDraw--;
                }
            }
            // The clock sits 25 pixels left of the top bar's horizontal center and 25 pixels above
            // its negated top edge.
            Position clockPosition = new Position(DrawContext.Camera.TopBarDisplayBounds.Width / 2 - 25, -DrawContext.Camera.TopBarDisplayBounds.Y - 25);
            if (readOnlyGameState.currentLevel.IsDefinedAsAnArena)
            {
                // A null arena timer draws nothing. Times here are in frames at 60 per second, so
                // 600 turns the clock red for the last 10 seconds. A blink threshold of 0 blinks
                // only at exactly 0, since negative times are not drawn.
                if (readOnlyGameState.currentLevelBehaviour.arenaState.timeRemaining != null)
                {
                    // Arena: Draw time remaining.
                    this.DrawShotClock(clockPosition, readOnlyGameState.currentLevelBehaviour.arenaState.timeRemaining, 600, 0);
                }
            }
            else
            {
                if (readOnlyGameState.storyProgress.studyBreakStartedAt > -1)
                {
                    // Study break.
                    int timeRemaining = 300 * 60 + readOnlyGameState.storyProgress.studyBreakStartedAt - readOnlyGameState.frameCounter;
                    this.DrawShotClock(clockPosition, timeRemaining, 30 * 60, 10 * 60);
                }
                else if (readOnlyGameState.storyProgress.subwayTripStartedAt > -1)
                {
                    // Subway sequence.
                    int timeRemaining = 30 * 60 + readOnlyGameState.storyProgress.subwayTripStartedAt - readOnlyGameState.frameCounter;
                    this.DrawShotClock(clockPosition, timeRemaining, -1, -1);
                }
                else if (readOnlyGameState.storyProgress.baseDestructStartedAt > -1)
                {
                    // Base destruct.
                    int timeRemaining = 3 * 3600 + readOnlyGameState.storyProgress.baseDestructStartedAt - readOnlyGameState.frameCounter;
                    this.DrawShotClock(clockPosition, timeRemaining, timeRemaining, timeRemaining);
                }
                else
                {
                    // Determine if to draw the wanted badge.
                    if (readOnlyGameState.storyProgress.wantedLevel != WantedLevel.Clear)
                    {
                        // Wanted level units, draw the wanted badge.
                        this.DrawWantedBadge(clockPosition, wantedLevelToDraw, readOnlyGameState.wantedWarningTimer);
                    }
                    else
                    {
                        // Draw the clock.
                        this.DrawGameClock(readOnlyGameState, clockPosition);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the badge for the given level 11 pixels right of the clock position, and draws
        /// nothing for Clear. Each higher level from Two to Four sits one more pixel up.
        /// </summary>
        private void DrawWantedBadge(Position clockPosition, WantedLevel wantedLevel, short warningTimer)
        {
            switch (wantedLevel)
            {
                case WantedLevel.Clear:
                    break;
                case WantedLevel.Warning:
                    Position p = clockPosition + new Position(11, 0);
                    // The warning timer is in frames and is shown as two seconds digits. For
                    // example, 750 frames give 12 seconds, drawn as 1 and 2 in gray, before the
                    // warning graphic.
                    int sec = warningTimer / 60;
                    int sec1 = (sec / 10) % 10, sec2 = sec % 10;
                    DrawContext.definitions.damageNumbers[sec1].Draw(DrawContext, p + new Position(-2, 6), false, NESColors.Gray);
                    DrawContext.definitions.damageNumbers[sec2].Draw(DrawContext, p + new Position(3, 6), false, NESColors.Gray);
                    this.Draw(wantedWarning.Frames[0], p);
                    break;

                case WantedLevel.One:
                    Position p1 = clockPosition + new Position(11, 0);
                    this.Draw(wantedLevel1.Frames[0], p1);
                    break;

                case WantedLevel.Two:
                    Position p2 = clockPosition + new Position(11, -1);
                    this.Draw(wantedLevel2.Frames[0], p2);
                    break;

                case WantedLevel.Three:
                    Position p3 = clockPosition + new Position(11, -2);
                    this.Draw(wantedLevel3.Frames[0], p3);
                    break;

                case WantedLevel.Four:
                    Position p4 = clockPosition + new Position(11, -3);
                    this.Draw(wantedLevel4.Frames[0], p4);
                    break;
            }
        }

        private void DrawGameClock(RCRUGameState gameState, Position clockPosition)
        {
            Clock clock = gameState.storyProgress.clock;
            // Day or night.
            this.Draw(clock.IsDay ? this.day.CurrentFrame : this.night.CurrentFrame, clockPosition);
            // Hands.
            Position hp = clockPosition + new Position(11, 11);
            // Both hands share the pivot (11, 11) from the clock's corner. Each is reduced mod 8
            // to pick one of eight poses; for example, hour 13 uses bigHands[5].
            this.Draw(this.bigHands[clock.hours % 8].CurrentFrame, hp);
            this.Draw(this.littleHands[clock.minutes % 8].CurrentFrame, hp);
        }

        private void DrawArena(CustomDrawContext drawContext, RCRUGameState gameState)
        {
            // Arena captions appear only during scenario steps 1 to 4. Step 3 lays out a winner
            // row, and the other steps draw the billboard centered until it is done.
            if (gameState.currentLevel.IsDefinedAsAnArena)
            {
                bool displayArenaStatus =
                    gameState.currentLevelBehaviour.currentScenarioStep == 1 ||
                    gameState.currentLevelBehaviour.currentScenarioStep == 2 ||
                    gameState.currentLevelBehaviour.currentScenarioStep == 3 ||
                    gameState.currentLevelBehaviour.currentScenarioStep == 4;

                if (displayArenaStatus)
                {
                    if (gameState.currentLevelBehaviour.currentScenarioStep == 3)
                    {
                        // Measure size
                        ArenaDrawInfo info = this.arenaDrawInfo;
                        // Each winner tag advances 30 pixels, or 35 when there is a single winner,
                        // with 5 pixels between tags.
                        int playerWidth = 30;
                        if (info.playersThatWon == 1)
                        {
                            playerWidth += 5;
                        }

                        // This pass repeats the drawing pass's offset arithmetic so that size/2
                        // can center the row. For two winners, size comes to -15 + 30 + (and width
                        // + 3) + 5 + 30 + 15, plus the width of the win animation.
                        int size = -15;
                        for (int i = 0; i < info.playersThatWon; i++)
                        {
                            bool lastOne = i == info.playersThatWon - 1;
                            if (i > 0)
                            {
                                size += 5;
                            }
                            if (info._1p)
                            {
                                size += playerWidth;
                                info._1p = false;
                            }
                            else if (info._2p)
                            {
                                size += playerWidth;
                                info._2p = false;
                            }
                            else if (info._3p)
                            {
                                size += playerWidth;
                                info._3p = false;
                            }
                            else if (info._4p)
                            {
                                size += playerWidth;
                                info._4p = false;
                            }
                            if (lastOne)
                            {
                                size += 15;
                            }
                            if (i < info.playersThatWon - 1)
                            {
                                size += and.cachedBounds.Width + 3;
                            }
                        }
                        int end;
                        if (info.playersThatWon > 1)
                        {
                            end = this.win.cachedBounds.Width;
                        }
                        else
                        {
                            end = this.wins.cachedBounds.Width;
                        }
                        size += end;

                        // Draw
                        Position center = DrawContext.Camera.WorldZeroCenterRoundedUp;
                        // The row starts half its measured width left of the world-zero center,
                        // shifted 15 right, and 5 pixels above it.
                        Position start = new Position(center.X - size / 2 + 15, center.Y - 5);
                        // A fresh copy restores the winner flags that the measuring pass cleared.
                        info = this.arenaDrawInfo;
                        int offset = 0;
                        for (int i = 0; i < info.playersThatWon; i++)
                        {
                            bool lastOne = i == info.playersThatWon - 1;
                            if (i > 0)
                            {
                                offset += 5;
                            }
                            if (info._1p)
                            {
                                this._1P.Frames[0].Draw(drawContext, new Position(start.X + offset, start.Y));
                                offset += playerWidth;
                                info._1p = false;
                            }
                            else if (info._2p)
                            {
                                this._2P.Frames[0].Draw(drawContext, new Position(start.X + offset, start.Y));
                                offset += playerWidth;
                                info._2p = false;
                            }
                            else if (info._3p)
                            {
                                this._3P.Frames[0].Draw(drawContext, new Position(start.X + offset, start.Y));
                                offset += playerWidth;
                                info._3p = false;
                            }
                            else if (info._4p)
                            {
                                this._4P.Frames[0].Draw(drawContext, new Position(start.X + offset, start.Y));
                                offset += playerWidth;
                                info._4p = false;
                            }
                            if (lastOne)
                            {
                                offset += 15;
                            }
                            if (i < info.playersThatWon - 1)
                            {
                                this.and.Frames[0].Draw(drawContext, new Position(start.X + offset, start.Y));
                                offset += and.cachedBounds.Width + 3;
                            }
                        }
                        // The win or wins billboard is drawn after the last tag, so the row reads
                        // like "1P and 3P win".
                        info.billboard.CurrentFrame.Draw(drawContext, new Position(start.X + offset, start.Y));
                    }
                    else
                    {
                        if (!this.arenaDrawInfo.billboard.Done)
                        {
                            Position center = Pixel3D.PointExtensions.AsPosition(DrawContext.Camera.WorldZeroBounds.Center);
                            ArenaDrawInfo info = this.arenaDrawInfo;
                            info.billboard.CurrentFrame.Draw(drawContext, center);
                        }
                    }
                }
            }
        }
        #endregion
        /**
         * Draws a shot clock counting down.
         * 
         * @param clockPosition The point at which the shot clock sits.
         * @param timeRemaining How much time remains. Pass null to draw nothing.
         * @param warningRemainingTime When should the clock turn red.
         * @param blinkRemainingTime When should the clock start blinking. In order to avoid blinking, pass a negative number.
         */
        private void DrawShotClock(Position clockPosition, int? timeRemaining, int warningRemainingTime, int blinkRemainingTime)
        {
            // Sets the inherited blinkEnabled flag and, while blinking, scales the color by the
            // inherited blink factor. Comparisons with a null time are false, so a null time
            // neither blinks nor turns red.
            this.blinkEnabled = timeRemaining <= blinkRemainingTime && timeRemaining != null;
            Color mainColor = timeRemaining <= warningRemainingTime && timeRemaining != null ? NESColors.Coquelicot : NESColors.White;
            Color color = this.blinkEnabled ? mainColor * this.blink : mainColor;

            Position clockPos = clockPosition;
            clockPos.X -= 12;
            clockPos.Y += 6;

            if (timeRemaining != null)
            {
                // Skip if negative.
                if (timeRemaining < 0)
                {
                    return;
                }

                // Draw level unit.
                int time = timeRemaining.GetValueOrDefault();
                // Converts frames at 60 per second into minutes and seconds. For example, 3000
                // frames give 0 minutes and 50 seconds, and 10800 give 3:00. Each digit is taken
                // mod 10, so minutes above 99 show only their last two digits.
                int min = time / 60 / 60;
                int sec = (time - min * 60 * 60) / 60;
                int min1 = (min / 10) % 10, min2 = min % 10;
                int sec1 = (sec / 10) % 10, sec2 = sec % 10;
                int charCount = 0, lastSpacing = 0;
                // Layout in pixels: the tens-of-minutes digit at 6, the minutes digit at 12, the
                // colon at 17, and the seconds digits at 21 and 27. The gap after the colon is one
                // pixel narrower.
                charCount += 6 - lastSpacing;
                lastSpacing = 0;
                // A zero tens-of-minutes digit is left blank, as in 0:50, unless minutes reach 100
                // or more.
                if (min >= 100 || min1 != 0)
                {
                    this.DrawContext.definitions.damageNumbers[min1].Draw(this.DrawContext, new Position(clockPos.X + charCount, clockPos.Y), false, color);
                }
                charCount += 6 - lastSpacing;
                lastSpacing = 0;
                this.DrawContext.definitions.damageNumbers[min2].Draw(this.DrawContext, new Position(clockPos.X + charCount, clockPos.Y), false, color);
                charCount += 4 - lastSpacing;
                lastSpacing = 0;
                Pixel3D.Animations.AnimationFrame colon = DrawContext.definitions.hud[new TagSet(Symbols.Colon)].Frames[0];
                colon.Draw(this.DrawContext, new Position(clockPos.X + charCount + 1, clockPos.Y), false, color);
                lastSpacing = 1;
                charCount += 6 - lastSpacing;
                lastSpacing = 0;
                this.DrawContext.definitions.damageNumbers[sec1].Draw(this.DrawContext, new Position(clockPos.X + charCount, clockPos.Y), false, color);
                charCount += 6 - lastSpacing;
                lastSpacing = 0;
                this.DrawContext.definitions.damageNumbers[sec2].Draw(this.DrawContext, new Position(clockPos.X + charCount, clockPos.Y), false, color);
                lastSpacing = 0;
            }
        }
        #region Dialogue
        /**
         * Updates the dialogue UI.
         */
        protected override void UpdateDialogue()
        {
            // Get state and local input.
            var gameState = this.game.gameStateManager.GameState;
            // In menu, shop and cutscene levels, a press skips the typing of the whole line. Both
            // drawers get the same speed, audio, skip rule, definitions and language.
            bool skipTypingEntireLine = this.game.gameStateManager.GameState.currentLevelBehaviour is MenuLevel
                || gameState.currentLevelBehaviour is ShopBehaviour
                || gameState.currentLevelBehaviour is CutsceneBehaviour; // If true, all lines can be skipped by mashing any button.
            this.dialogueDrawer.Update(
                gameState.typeSpeed, 
                this.uiContext.audioPlayer, 
                skipTypingEntireLine,
                gameState.dialogue,
                this.game.definitions, 
                this.localContext.LocalSettings.language);
            this.tickerDialogueDrawer.Update(
                gameState.typeSpeed, 
                this.uiContext.audioPlayer, 
                skipTypingEntireLine, 
                gameState.tickerDialogue, 
                this.game.definitions, 
                this.localContext.LocalSettings.language);
        }

        /**
         * Override of the HUD's dialogue draw logic.
         */
        protected override void DrawDialogue()
        {
            // Get state and the camera.
            var gameState = this.game.gameStateManager.GameState;
            Pixel3D.Camera camera = this.DrawContext.Camera;

            // Dialogue.
            Position center = Pixel3D.PointExtensions.AsPosition(camera.WorldZeroBounds.Center);
            Position right = new Position(camera.WorldZeroBounds.Right, camera.WorldZeroBounds.Top);
            XNARectangle bar = camera.BottomBarDisplayBounds;
            XNARectangle top = camera.TopBarDisplayBounds;
            // Bar rectangles are in display space, and their negated Y values are the draw-space
            // tops of the top and bottom bars.
            int uiTopY = -top.Y, uiBottomY = -bar.Y;
            int satY = 40;

            // Exception to dialog drawing: adam does his own kind of dialog.
            Adam adam = gameState.fullScreenEffect as Adam;
            // This effect's own interface is drawn before the regular dialogue or ticker, and the
            // regular path still runs after it.
            if (adam != null)
            {
                adam.DrawSatMagicUi(this.DrawContext, right, satY, top, uiTopY, bar, uiBottomY);
            }

            // Regular dialog logic.
            if (gameState.wantedTicks > 0)
            {
                // Draw the ticker instead.
                this.DrawWantedTicker(gameState, center, uiBottomY, bar);
            }
            else
            {
                // Regular dialog.
                var definitions = this.game.gameStateManager.GameState.definitions;
                var lang = this.game.gameStateManager.GameState.language;
                // The level behaviour may supply a marquee anchor for the dialogue. Otherwise the
                // dialogue is anchored at the bottom bar's left edge and negated top.
                if (!this.game.gameStateManager.GameState.currentLevelBehaviour.TryGetMarqueePosition(DrawContext, definitions, lang, out var anchor))
                {
                    anchor = new Position(bar.X, -bar.Y, 0);
                }
                dialogueDrawer.Draw(this.DrawContext, this.DrawContext.Camera, anchor,  this.localContext.LocalSettings.language);
            }
        }

        private void DrawWantedTicker(RCRUGameState readOnlyGameState, Position center, int bottomY, XNARectangle bottomBar)
        {
            // The breaking-news graphic is drawn 155 pixels left of center until its player is
            // done.
            if (!readOnlyGameState.breakingNews.Done)
            {
                this.Draw(readOnlyGameState.breakingNews.CurrentFrame, new Position(center.X - 155, center.Y));
            }
            int armY = bottomY - 26;
            // Tiles the ticker arm one pixel column at a time: left frames from the bar's left
            // edge to x -1, and right frames from x 0 to the bar's right edge.
            for (int left = bottomBar.Left; left < 0; left++)
            {
                this.newsTickerLeft.CurrentFrame.Draw(this.DrawContext, new Position(left, armY + 26));
            }
            for (int right = 0; right < bottomBar.Right; right++)
            {
                this.newsTickerRight.CurrentFrame.Draw(this.DrawContext, new Position(right, armY + 26));
            }
            this.Draw(newsTickerIdle.CurrentFrame, new Position(0, armY));
            // The live marker sits 30 pixels in from the bar's right edge, but never left of x
            // 157.
            this.Draw(readOnlyGameState.live.CurrentFrame, new Position(Math.Max(157, bottomBar.Right - 30), armY + 28));
            // Ticker text is clipped to a 215 by 12 box starting at x -92. BeginScrollBox and
            // EndScrollBox must pair, so EndScrollBox runs even when there is no current line.
            XNARectangle tickerViewport = new XNARectangle(-92, bottomBar.Y - 17, 215, 12);
            this.DrawContext.BeginScrollBox(tickerViewport);
            if (localContext.Dialogue.CurrentLine != null)
            {
                int scrollTicks = readOnlyGameState.wantedScrollTicks;

                // The offset at which the last little dialogue ends
                // 95 for the cop line, actual last line (Stop breathing!) ends at 12 right before the scroll offset for it starts
                // scroll offset = 23 + (95 - end)
                // scroll offset = 23 + 95 - end
                // scroll offset + end - 95 = 23
                // end - 95 = 23 - scroll offset
                // end - 95 + 95 = 23 - scroll offset + 95
                // end = 118 - scroll offset
                int last = 118;

                // The number of pixels the left edge of the dialog is off by
                Position dialogPosition = new Position(last - scrollTicks, -bottomBar.Y + 19);

                tickerDialogueDrawer.Draw(this.DrawContext, this.DrawContext.Camera, dialogPosition, this.localContext.LocalSettings.language);
            }
            this.DrawContext.EndScrollBox();
        }
        #endregion
        #region Player boxes
        /// <summary>
        /// Slot rectangles in display space are 82 pixels wide, starting at x -180 for slot 0. Slot
        /// 3 therefore spans 66 to 148, with the top bar's Y and height.
        /// </summary>
        private static XNARectangle PlayerSlotDisplayBounds(Pixel3D.Camera camera, int playerIndex)
        {
            XNARectangle bar = camera.TopBarDisplayBounds;
            return new XNARectangle()
            {
                X = -180 + 82 * playerIndex,
                Y = bar.Y,
                Width = 82,
                Height = bar.Height
            };
        }

        /// <param name="slotIndex">The index of the controller assigned to this player.</param>
        private void DrawPlayerBox(int slotIndex, Character player)
        {
            var gameState = this.game.gameStateManager.GameState;
            // Get metrics.
            int iy = -this.DrawContext.Camera.TopBarDisplayBounds.Y - 19;

            if (this.game.gameStateManager.GameState.currentLevelBehaviour.IsArena)
            {
                iy -= 3;
            }
            int slotStart = 82 * (slotIndex + 1);

            // Get controller.
            PlayerController controller = player.controller as PlayerController;

            // Portrait.
            Position head = new Position(-252 + slotStart, iy);
            // A player who is all dead shows the shared defeated head from the HUD definitions
            // instead of their own portrait.
            Animation headAnimation = !player.AllDead ? player.animationSet[HeadTags] : gameState.definitions.hud[DeadHeadTags];
            this.Draw(headAnimation.Frames[0], head);

            // Stamina.
            if (!player.AllDead)
            {
                short max = player.GetMaxPower(gameState);
                float pieLength = max / 27f;
                // Stamina is scaled to 27 pips and truncated, and reaching exactly max forces all
                // 27. For example, max 100 and stamina 50 give 50 / 3.70 = 13.5, so 13 pips.
                // Position 0 uses the first variant whenever stamina is above 0, and the loop
                // fills positions 1 to 12.
                int drawnStamina = player.stamina == max ? 27 : (int)(player.stamina / pieLength);
                int merlinTiredStamina = controller != null ? Math.Max(0, controller.GetMerlinMoveThreshold(player)) : 0;
                // At or below the controller's threshold, the first stamina pip disappears for 12
                // of every 40 frames. A null controller uses a threshold of 0.
                bool blinked = player.stamina <= merlinTiredStamina && gameState.frameCounter % 40 < 12;
                if (player.stamina > 0)
                {
                    Position pos = new Position(-252 + slotStart + 11, iy + 14);
                    if (!blinked)
                    {
                        this.Draw(this.staminaFirst.CurrentFrame, pos);
                    }
                }
                for (int i = 1; i < drawnStamina; i++)
                {
                    int doubled = i + i;
                    Position pos = new Position(-252 + doubled + slotStart + 11, iy + 14);
                    this.Draw(this.stamina.CurrentFrame, pos);
                }
            }

            // Special meter.
            if (controller != null)
            {
                // Willpower.
                if (!player.AllDead)
                {
                    // Willpower is scaled 7 units to 3 pips. The float comparison draws a pip for
                    // any fraction, so willPower 5 gives 2.14 and three pips, and willPower 1
                    // gives the first pip only.
                    float pieLength = 7 / 3f;
                    float drawnWillpower = controller.willPower / pieLength;
                    if (drawnWillpower > 0)
                    {
                        Position pos = new Position(-252 + slotStart + 11, iy + 10);
                        this.Draw(this.willpowerFirst.CurrentFrame, pos);
                    }
                    for (int i = 1; i < drawnWillpower; i++)
                    {
                        int doubled = i + i;
                        Position pos = new Position(-252 + doubled + slotStart + 11, iy + 10);
                        this.Draw(this.willpower.CurrentFrame, pos);
                    }
                }

                // Throw power.
                if (!player.AllDead && !(player is Sentinel))
                {
                    // The special meter is scaled to 27 pips of maxSpecialPower and is never drawn
                    // for a Sentinel. As with willpower, a partial pip counts.
                    float pieLength = controller.maxSpecialPower / 27f;
                    float drawnSpecial = controller.specialPower / pieLength;
                    if (drawnSpecial > 0)
                    {
                        Position pos = new Position(-252 + slotStart + 11, iy + 7);
                        this.Draw(this.specialFirst.CurrentFrame, pos);
                    }
                    for (int i = 1; i < drawnSpecial; i++)
                    {
                        int doubled = i + i;
                        Position pos = new Position(-252 + doubled + slotStart + 11, iy + 7);
                        this.Draw(this.special.CurrentFrame, pos);
                    }
                }

                // Fatigue pips.
                if (!player.AllDead)
                {
                    // Energy is scaled to 9 pips, truncated and capped at 9. For example,
                    // maxEnergy 90 and energy 45 give 4.5, so 4 pips.
                    float pipLength = controller.maxEnergy / 9f;
                    int fatiguePips = (int)Math.Min(9f, player.energy / pipLength);
                    for (int i = 0; i < fatiguePips; i++)
                    {
                        int doubled = i + i;
                        Position pos = new Position(-252 + doubled + slotStart - 8, iy - 4);
                        this.Draw(this.fatiguePips[i].CurrentFrame, pos);
                    }
                }

                // Inventory.
                if (!player.AllDead && controller.backpack != null)
                {
                    // Five slots 11 pixels apart. The first slot shows the active frame whenever
                    // the backpack holds anything, and items fill from controller.itemIndex
                    // onward.
                    int draw = 0;
                    for (int i = 0; i < 5; i++)
                    {
                        int xPos = i * 11;
                        Position slot = new Position(-252 + xPos + slotStart + 10, iy - 4);

                        // Slot.
                        this.Draw(i == 0 && controller.backpack.inventory.Count > 0 ? this.invActive.CurrentFrame : this.invInactive.CurrentFrame, slot);

                        // Items.
                        int drawIndex = controller.itemIndex + i;
                        if (drawIndex <= controller.backpack.inventory.Count - 1)
                        {
                            var item = controller.GetInventoryItem(gameState.definitions, drawIndex);

                            if (item == null)
                            {
                                continue;
                            }
                            this.DrawInventoryItem(item, gameState, slotStart + xPos, iy);
                            draw++;
                        }
                    }
                    // The remaining slots wrap around to the start of the inventory, at most 4
                    // items and never past itemIndex. For example, with 4 items and itemIndex 2,
                    // the first loop draws items 2 and 3 in slots 0 and 1, and this loop draws
                    // items 0 and 1 in slots 2 and 3.
                    int revolve = Math.Min(5 - draw, Math.Min(4, controller.itemIndex));
                    for (int i = 0; i < revolve; i++)
                    {
                        int xPos = (draw + i) * 11;
                        var item = controller.GetInventoryItem(gameState.definitions, i);
                        if (item == null)
                        {
                            continue;
                        }
                        this.DrawInventoryItem(item, gameState, slotStart + xPos, iy);
                    }
                }

                // Score.
                if (!player.AllDead)
                {
                    Position pos = new Position(-252 + slotStart - 9, iy - 11);
                    // Money is shown only outside arenas.
                    if (!this.game.gameStateManager.GameState.currentLevelBehaviour.IsArena)
                    {
                        MoneyDrawer.DrawHud(DrawContext, pos, controller.Money);
                    }
                }
            }

            // Runs for every drawn box, alive or dead, so tutorial highlights always use this
            // box's placement.
            this.DrawTutorialHighlights(slotIndex, gameState, slotStart, iy, headAnimation);

            // Draw combo counter.
            if (comboDisplayTicks[slotIndex] > 0)
            {
                var cp = new Position(-252 + slotStart - 5, iy - 28);
                // Capped at 99, so at most two digits. A single digit is followed by the hit label
                // 12 pixels to the right.
                var comboHits = Math.Min(99, (int)lastComboHits[slotIndex]);

                if (comboHits < 10)
                {
                    var ones = comboHits > 9 ? comboHits - 10 : comboHits;
                    ones %= 10;
                    Draw(comboNumbers[ones].CurrentFrame, cp);
                    cp.X += 9 + 3;
                }
                else if (comboHits < 100)
                {
                    // Both lines reduce the count to its ones digit. For example, 42 becomes 32,
                    // then 22, 12 and finally 2, while 15 becomes 5.
                    var ones = comboHits > 9 ? comboHits - 10 : comboHits;
                    while (ones > 9)
                    {
                        ones -= 10;
                    }

                    var tens = comboHits /= 10;
                    tens = tens > 9 ? tens - 10 : tens;

                    var offset = 3;
                    // A tens digit of 1 moves the next glyph 9 pixels instead of 12, and a ones
                    // digit of 1 moves the label 14 instead of 12. For example, 15 places 1, then
                    // 5 at +9, then the label at +12 more.
                    if (tens == 1)
                    {
                        offset -= 3;
                    }
                    Draw(comboNumbers[tens].CurrentFrame, cp);
                    cp.X += 9 + offset;

                    offset = 3;
                    if (ones == 1)
                    {
                        offset += 2;
                    }
                    Draw(comboNumbers[ones].CurrentFrame, cp);
                    cp.X += 9 + offset;
                }

                Draw(comboHit.CurrentFrame, cp);
            }
        }

        private void DrawTutorialHighlights(int slotIndex, RCRUGameState readOnlyGameState, int slotStart, int iy, Animation head)
        {
            var popUpMenu = readOnlyGameState.currentLevelBehaviour.popupMenu;
            // Highlights are added only when the level's popup menu is a PopUpMenu aimed at this
            // slot. Each tutorial symbol adds a rectangle to DrawContext.tutorialHighlights in
            // coordinates relative to the box origin.
            if (popUpMenu != null && readOnlyGameState.currentLevelBehaviour.popUpPlayerIndex == slotIndex && popUpMenu.host is PopUpMenu)
            {
                var pum = (PopUpMenu)popUpMenu.host;
                var offset = new Point(-252 + slotStart, iy);
                // The level, XP and death tutorials all highlight the portrait's cached bounds at
                // the box origin.
                if (pum.tutorialSymbol == Symbols.LevelUpTutorial)
                {
                    var rect = head.cachedBounds;
                    this.DrawContext.tutorialHighlights.Add((rect + offset).AsXNARectangle());
                }
                if (pum.tutorialSymbol == Symbols.XpTutorial)
                {
                    var rect = head.cachedBounds + new Point(-252 + slotStart, iy);
                    this.DrawContext.tutorialHighlights.Add(rect.AsXNARectangle());
                }
                if (pum.tutorialSymbol == Symbols.DeathTutorial)
                {
                    var rect = head.cachedBounds;
                    this.DrawContext.tutorialHighlights.Add((rect + offset).AsXNARectangle());
                }
                if (pum.tutorialSymbol == Symbols.InventoryTutorial)
                {
                    // The meter highlights are 56 pixels wide (4 × 11 + 12), centered 37 pixels
                    // right of the origin. They sit at the inventory row (y - 4, height 10), the
                    // stamina row (+14), the willpower row (+10) and the special row (+6).
                    var w = 4 * 11 + 12;
                    var h = 10;
                    var rect = new Pixel3D.Bounds(-(w / 2), w / 2, 0, h);
                    var offset2 = offset;
                    offset2.X += 37;
                    offset2.Y -= 4;
                    this.DrawContext.tutorialHighlights.Add((rect + offset2).AsXNARectangle());
                }
                if (pum.tutorialSymbol == Symbols.StaminaTutorial)
                {
                    var w = 4 * 11 + 12;
                    var h = 4;
                    var rect = new Pixel3D.Bounds(-(w / 2), w / 2, 0, h);
                    var offset2 = offset;
                    offset2.X += 37;
                    offset2.Y += 14;
                    this.DrawContext.tutorialHighlights.Add((rect + offset2).AsXNARectangle());
                }
                if (pum.tutorialSymbol == Symbols.WillpowerTutorial)
                {
                    var w = 4 * 11 + 12;
                    var h = 3;
                    var rect = new Pixel3D.Bounds(-(w / 2), w / 2, 0, h);
                    var offset2 = offset;
                    offset2.X += 37;
                    offset2.Y += 10;
                    this.DrawContext.tutorialHighlights.Add((rect + offset2).AsXNARectangle());
                }
                if (pum.tutorialSymbol == Symbols.EnergyTutorial)
                {
                    // The energy highlight is 20 pixels wide, centered on the box origin, on the
                    // fatigue pip row.
                    var w = 4 * 5;
                    var h = 3;
                    var rect = new Pixel3D.Bounds(-(w / 2), w / 2, 0, h);
                    var offset2 = offset;
                    offset2.Y -= 4;
                    this.DrawContext.tutorialHighlights.Add((rect + offset2).AsXNARectangle());
                }
                if (pum.tutorialSymbol == Symbols.SpecialTutorial)
                {
                    var w = 4 * 11 + 12;
                    var h = 3;
                    var rect = new Pixel3D.Bounds(-(w / 2), w / 2, 0, h);
                    var offset2 = offset;
                    offset2.X += 37;
                    offset2.Y += 6;
                    this.DrawContext.tutorialHighlights.Add((rect + offset2).AsXNARectangle());
                }
            }
        }

        public bool DutyCycle(int ticks)
        {
            var gameState = this.game.gameStateManager.GameState;
            // Because && binds tighter than ||, this is true whenever ticks is 0, and otherwise on
            // every nonzero frame that is a multiple of ticks. For example, ticks 30 gives true on
            // frames 30 and 60, but false on frame 0.
            return ticks == 0 || gameState.frameCounter % ticks == 0 && gameState.frameCounter != 0;
        }

        private void DrawInventoryItem(InventoryItem item, RCRUGameState gameState, int slotStart, int iy)
        {
            // Items are drawn with their small food animation. slotStart already includes the
            // slot's 11-pixel step, and the item sits 15 pixels in and one pixel below the slot
            // frame.
            var path = new TagSet(item.itemTag, Symbols.Small);
            var animation = gameState.definitions.food[path];
            Position pos = new Position(-252 + slotStart + 15, iy - 4);
            Position pos2 = pos;
            pos2.Y += 1;

            this.Draw(animation.Frames[0], pos2);
        }
        #endregion
        #region HandleInput
        /**
         * Handles user input for screens.
         */
        public override void HandleInput(GameMenu gameMenu, MultiInputState currentInput, MultiInputState lastInput)
        {
            // Detect pause button press on each player.
            if (!this.IsExiting)
            {
                PeerInfo pi = null;
                if (game.IsNetworkGame)
                {
                    pi = this.game.network.LocalPeerInfo;
                }
                if (game.IsNetworkGame)
                {
                    if (pi != null)
                    {
                        // In netplay, only the first player assigned to this peer can open a
                        // modal. Local play offers the chance to each entry of the player list.
                        int firstLocal = pi.InputAssignment.GetFirstAssignedPlayerIndex();
                        var player = this.allPlayers[firstLocal];
                        if (player != null)
                        {
                            // For netplay, try invoke for 1st local player
                            game.TryInvokeModal(player, currentInput, lastInput);
                        }
                    }
                }
                else
                {
                    foreach (var actor in this.allPlayers)
                    {
                        // For local play, try invoke modal for all players
                        game.TryInvokeModal(actor, currentInput, lastInput);
                    }
                }
            }
        }
        #endregion
        #region Drop-In
        public void SetDropInSource(UnlockCollection unlocks)
        {
            // Selections are reset only when a different unlock collection arrives, so setting the
            // same one again keeps any open pickers.
            if (this.dropInSource != unlocks)
            {
                this.dropInSource = unlocks;
                Array.Clear(this.dropInSelection, 0, this.dropInSelection.Length);
            }
        }
        public void ClearDropIns()
        {
            Array.Clear(dropInSelection, 0, this.dropInSelection.Length);
        }
        public void UpdateDropIns(MultiInputState currentInput, MultiInputState lastInput)
        {
            // Drop-in is for local play only. Without a source, all pickers are closed, and while
            // drawing is suppressed, open pickers are kept but ignore input.
            if (this.game.IsNetworkGame || this.dropInSource == null)
            {
                this.ClearDropIns();
                return;
            }
            if (DrawingSuppressed)
            {
                return;
            }
            var players = this.game.gameStateManager.GameState.GetAllPlayers(true);
            for (int i = 0; i < 4; i++)
            {
                if (players[i] != null)
                {
                    // An occupied slot closes its picker, so a player who joins by other means
                    // leaves no stale selection.
                    this.dropInSelection[i] = new SelectedCharacter();
                }
                else
                {
                    var input = new PlayerInput(lastInput[i], currentInput[i]);
                    // The allowed characters are rebuilt from the game type, act, story-reset flag
                    // and exclusive-character flag on every update, so a picker can lose its
                    // current choice.
                    ulong mask = UnlockCollection.GetMaskFor(
                        this.game.gameStateManager.GameState.gameType == GameType.Arena,
                        this.game.gameStateManager.GameState.storyProgress.Act == 0,
                        this.game.gameStateManager.GameState.storyProgress.wonAndResetStory,
                        this.dropInSource.HasExclusiveKunioAndRiki
                    );
                    // A selection that the mask no longer allows is replaced by a random allowed
                    // character, with the negative sound.
                    if (dropInSelection[i].Valid && (mask & dropInSelection[i].characterType.GetUnlockBit()) == 0)
                    {
                        dropInSelection[i] = new SelectedCharacter(dropInSource.GetRandomAvailable(dropInRandom, mask));
                        this.uiContext.audioPlayer.PlayCueGlobal(CueName.NavNegativeSound, null);
                    }
                    if (dropInSelection[i].Valid)
                    {
                        // Left and right step through allowed characters in opposite directions.
                        // Both presses can apply in the same update.
                        if (input.WentDown(PlayerButton.Left))
                        {
                            dropInSelection[i] = new SelectedCharacter(dropInSource.GetNextAvailable(dropInSelection[i].characterType, mask, -1));
                            this.uiContext.audioPlayer.PlayCueGlobal(CueName.NavPositiveSound, null);
                        }
                        if (input.WentDown(PlayerButton.Right))
                        {
                            dropInSelection[i] = new SelectedCharacter(dropInSource.GetNextAvailable(dropInSelection[i].characterType, mask, +1));
                            this.uiContext.audioPlayer.PlayCueGlobal(CueName.NavPositiveSound, null);
                        }
                        // Jump or punch adds the player with the chosen character and skin, then
                        // closes the picker. Grab or kick closes it without joining.
                        if (input.WentDown(PlayerButton.Jump) ||
                            input.WentDown(PlayerButton.Punch))
                        {
                            this.uiContext.audioPlayer.PlayCueGlobal(CueName.NavSelectSound, null);
                            this.game.gameStateManager.LocalAddPlayer(i, dropInSource, dropInSelection[i].characterType, dropInSelection[i].skinIndex);
                            dropInSelection[i] = new SelectedCharacter();
                        }
                        else if (input.WentDown(PlayerButton.Grab) ||
                            input.WentDown(PlayerButton.Kick))
                        {
                            dropInSelection[i] = new SelectedCharacter();
                        }
                    }
                    else if (input.WentDown(PlayerButton.Start))
                    {
                        dropInSelection[i] = new SelectedCharacter(dropInSource.GetRandomAvailable(dropInRandom, mask));
                        this.uiContext.audioPlayer.PlayCueGlobal(CueName.NavPositiveSound, null);
                    }
                }
            }
        }
        private void DrawDropIn(int i)
        {
            var bounds = PlayerSlotDisplayBounds(DrawContext.Camera, i);
            bounds.Inflate(-2, 0);
            var iy = -DrawContext.Camera.TopBarDisplayBounds.Y - 19;
            // An open picker shows the head, carets on either side, a level line and the
            // character's custom name. The level is that of the unlocked hero with data, or 1 when
            // there is none.
            if (dropInSelection[i].Valid)
            {
                Draw(dropInSelection[i].GetAnimationSet(DrawContext.definitions)[Symbols.Head].Frames[0], new Position(-252 + 82 * (i + 1) + 5, iy));
                Draw(caret.CurrentFrame, new Position(-252 + 82 * (i + 1) - 8, iy + 5), flipX: true);
                Draw(caret.CurrentFrame, new Position(-252 + 82 * (i + 1) - 8 + 25, iy + 5), flipX: false);
                if (dropInSource != null)
                {
                    var hero = dropInSource.GetHeroIfUnlockedAndHasData(dropInSelection[i].characterType);
                    var level = hero == null ? 1 : hero.Level;
                    var levelText = uiContext.loc.GetSingleString(Symbols.Level) + " " + level;
                    DrawText(uiContext.defaultFont, levelText, new Position(-252 + 82 * (i + 1) + 24, iy + 22 - 6), NESColors.Jasmine);
                }
                var customName = game.gameStateManager.GameState.GetCustomName(dropInSelection[i].characterType);
                DrawText(uiContext.defaultFont, customName, new Position(-252 + 82 * (i + 1) + 24, iy + 12 - 6));
            }
            else
            {
                // A closed picker shows a waiting message in netplay and a join prompt when a
                // source is set. With neither, the slot stays blank.
                var pos = new Position(-252 + 82 * (i + 1) + 6, iy + 12);
                if (game.IsNetworkGame)
                {
                    DrawText(uiContext.defaultFont, uiContext.loc.GetSingleString(Symbols.WaitingForPlayers), pos);
                }
                else if (dropInSource != null)
                {
                    DrawText(uiContext.defaultFont, uiContext.loc.GetSingleString(Symbols.JoinIn), pos);
                }
            }
        }
        #endregion

        /// <summary>
        /// A value type, so DrawArena's local copies can clear the slot flags while walking the
        /// winners without changing the stored field. The flags mark which slots won, and
        /// playersThatWon counts them.
        /// </summary>
        private struct ArenaDrawInfo
        {
            public AnimationPlayer billboard;
            public bool _1p;
            public bool _2p;
            public bool _3p;
            public bool _4p;
            public byte playersThatWon;
        }
    }
}
