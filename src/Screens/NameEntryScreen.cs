/*
 * Runs a name-entry menu where a player picks characters from one of three character grids to
 * build a name of up to six characters, while an animated character walks on, reacts to each input
 * and walks off. Input updates the name buffer, the caret (row and column) and the yes or no
 * reaction state. UpdateScreen advances those reactions and the walk state machine each tick, and
 * DrawScreen renders the grid, the name slots and the character from the same fields. Confirming
 * or cancelling starts the walk off. Once the character is gone, the name has already been saved
 * to the game state or to local settings, and the screen exits.
 */
using System;
using System.Globalization;
using Common;
using fwd.rollback;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Pixel3D;
using Pixel3D.Animations;

using Color = Microsoft.Xna.Framework.Color;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using RCRU.Engine;
using RCRU.Helpers;
using RCRU.Engine.UI;

namespace RCRU.Screens
{
    internal class NameEntryScreen : LocalScreen
    {
        /// <summary>
        /// Tag sets used by DrawCaret to look up the caret animation in the HUD definitions; the
        /// vertical pair differ only by the reverse tag.
        /// </summary>
        protected static readonly TagSet CaretTags = new TagSet(Symbols.Caret);
        protected static readonly TagSet CaretVerticalTags = new TagSet(Symbols.Caret, Symbols.Vertical);
        protected static readonly TagSet CaretVerticalReverseTags = new TagSet(Symbols.Caret, Symbols.Vertical, Symbols.Reverse);

        /// <summary>
        /// Length of the name buffer, so valid dashIndex values run from 0 to 5.
        /// </summary>
        private const int MaxChars = 6;
        private const char Space = ' ';

        /// <summary>
        /// Shared grid instances; grid is always one of these three, and the code compares by
        /// reference to tell which one is active.
        /// </summary>
        private static readonly CharacterGrid EuroStandard = CharacterGrid.EuroStandard();
        private static readonly CharacterGrid EuroSpecial = CharacterGrid.EuroSpecial1();
        private static readonly CharacterGrid Hirigana = CharacterGrid.Hirigana();

        /// <summary>
        /// Walk state machine: WalkOn leads to Arriving and then Arrived; Dismiss switches to
        /// WalkOff, which leads to Gone and the screen exit.
        /// </summary>
        private enum PlayerState
        {
            WalkOn,
            WalkOff,
            Arriving,
            Arrived,
            Gone
        }

        /// <summary>
        /// Yes reaction sequence: Start plays the yes animation, Finish plays it in reverse, and
        /// Finished waits for the end before returning to stand; null means no reaction is running.
        /// </summary>
        private enum YesState
        {
            Finished,
            Start,
            Finish,
        }

        /// <summary>
        /// No reaction sequence: Start and Finish each play the no animation, so it runs twice
        /// before Finished returns to stand.
        /// </summary>
        private enum NoState
        {
            Finished,
            Start,
            Finish,
        }

        private readonly PlayerIndex playerIndex;
        private readonly LocalScreen parent;

        private const int WalkSpeed = 4;

        /// <summary>
        /// When this is null, the name is read from and written to local settings instead of a
        /// per-character custom name.
        /// </summary>
        private readonly RCRUGameState gameStateToStoreNames;
        private readonly CharacterType characterTypeToStoreNameFor;

        private readonly Animation yes;
        private readonly Animation yesReverse;
        private readonly Animation no;
        private readonly Animation stand;
        private readonly Animation walk;
        private readonly Animation order;
        private AnimationPlayer player;
        private CharacterGrid grid;

        /// <summary>
        /// Fixed six-slot buffer where '\0' marks an empty slot; revert writes a space instead,
        /// which FinishedEditing trims only from the ends.
        /// </summary>
        private readonly char[] name;
        /// <summary>
        /// Index of the slot currently being edited, shown by the blinking underscore.
        /// </summary>
        private int dashIndex;
        /// <summary>
        /// Caret cell within the active grid; row-major, so it is read through GetCurrentLetter.
        /// </summary>
        private int column;
        private int row;
        /// <summary>
        /// True while the erase prompt is shown; the next advance press erases the name and a
        /// revert press cancels the prompt.
        /// </summary>
        private bool confirmEraseName;

        private Position standPosition;
        private Position exitedStageLeft;
        private Position playerPosition;

        /// <summary>
        /// Total distance walked so far. It keeps growing across WalkOn and WalkOff, because
        /// playerPosition is rebuilt from a fixed start every tick.
        /// </summary>
        private int walkedLeft;
        private PlayerState playerState = PlayerState.WalkOn;
        private YesState? yesState = null;
        private NoState? noState = null;
        /// <summary>
        /// Left at default until the first UpdateScreen, and DrawScreen skips drawing while it is
        /// zero.
        /// </summary>
        private Position position = default(Position);

        /// <summary>
        /// Sets up the name buffer and the animations, and starts the title music. The grid starts
        /// on Hirigana for Japanese and on EuroStandard otherwise.
        /// </summary>
        public NameEntryScreen(UIContext uiContext, RCRUGame game, PlayerIndex playerIndex, RCRUGameState gameStateToStoreNames, CharacterType characterTypeToStoreNameFor, AnimationSet animationSet, LocalScreen parent) : base(uiContext, game)
        {
            // The blink fields drive the blink factor that DrawScreen applies to the underscore
            // under dashIndex: 0.4 s on, then 0.4 s off.
            blinkEnabled = true;
            blinkOnFor = TimeSpan.FromSeconds(0.4);
            blinkOffFor = TimeSpan.FromSeconds(0.4);

            this.playerIndex = playerIndex;
            this.parent = parent;
            this.gameStateToStoreNames = gameStateToStoreNames;
            this.characterTypeToStoreNameFor = characterTypeToStoreNameFor;
            dashIndex = 0;
            // Load existing name or the default name.
            var existingName = gameStateToStoreNames != null ? gameStateToStoreNames.GetCustomName(characterTypeToStoreNameFor) : uiContext.localSettings.playerName;
            // A null stored name falls back to the localized default name.
            var loadedText = existingName ?? uiContext.loc.GetSingleString(Symbols.DefaultPlayerName);

            name = new char[MaxChars];
            // Only the first six characters are copied, so "Alexander" becomes "Alexan". A shorter
            // name leaves its trailing slots as '\0'.
            for (var i = 0; i < Math.Min(MaxChars, loadedText.Length); i++)
                name[i] = loadedText[i];

            SetPermanentMarquee(new TagSet(Symbols.NameYourCharacter));

            // A null animation set falls back to the alex set.
            animationSet = animationSet ?? game.definitions.alex;

            stand = animationSet[new TagSet(Symbols.Stand, Symbols.HoldingNothing, Symbols.OnGround)];
            walk = animationSet[new TagSet(Symbols.Walk, Symbols.HoldingNothing)];
            order = animationSet[new TagSet(Symbols.OrderUp)];
            yes = animationSet[new TagSet(Symbols.YesDown)];
            yesReverse = animationSet[new TagSet(Symbols.YesUp)];
            no = animationSet[new TagSet(Symbols.No)];

            player = new AnimationPlayer(walk);

            uiContext.audioPlayer.PlayMenuMusic(CueName.TitlesMusic, true, false);

            // Always use Hirigana if the language is Japanese.
            var gridLanguage = uiContext.localSettings.language;

            // The early return keeps the EuroStandard assignment below from overwriting the
            // Hirigana choice.
            if (gridLanguage == Language.JaJp) 
            {
                grid = Hirigana;
                return;
            }

            grid = EuroStandard;
        }

        /// <summary>
        /// Rebuilds the fixed positions every tick, then moves the character according to
        /// playerState. While the character is Arrived, it also advances any pending yes or no
        /// reaction.
        /// </summary>
        protected override void UpdateScreen(GameMenu gameMenu)
        {
            position = new Position(-116, 145, 0);
            player.Tick();

            standPosition = new Position(40, 152, 0);
            exitedStageLeft = new Position(-200, 152, 0);
            playerPosition = new Position(280, 152, 0);

            switch (playerState)
            {
                // X is recomputed as 280 minus walkedLeft. After 60 ticks, walkedLeft is 240 and X
                // lands exactly on 40, so the equality test matches because 240 is a multiple of
                // WalkSpeed.
                case PlayerState.WalkOn:
                    {
                        walkedLeft += WalkSpeed;
                        playerPosition.X -= walkedLeft;
                        player.SetWithoutRestart(walk);

                        if (playerPosition == standPosition)
                            playerState = PlayerState.Arriving;

                        break;
                    }
                // Continues from walkedLeft 240. After another 60 ticks, walkedLeft reaches 480
                // and X equals exactly -200, the off-stage position.
                case PlayerState.WalkOff:
                    {
                        walkedLeft += WalkSpeed;
                        playerPosition.X -= walkedLeft;
                        player.SetWithoutRestart(walk);

                        if (playerPosition == exitedStageLeft)
                            playerState = PlayerState.Gone;

                        break;
                    }
                // Plays the order animation once on arrival, then settles into stand. Input is
                // already accepted in this state, but reactions wait for Arrived.
                case PlayerState.Arriving:
                    playerPosition = standPosition;
                    player.SetWithoutRestart(order);

                    if (player.Done)
                    {
                        playerState = PlayerState.Arrived;
                        player.SetWithoutRestart(stand);
                    }
                    break;
                case PlayerState.Arrived:
                    playerPosition = standPosition;
                    break;
                // The IsExiting check makes sure ExitScreen and the parent re-add happen only
                // once, even though Gone stays set on later ticks.
                case PlayerState.Gone:
                    if (!IsExiting)
                    {
                        ExitScreen();
                        if (parent is LobbyScreen)
                        {
                            // A lobby parent is reset and pushed back onto the screen manager
                            // after this screen exits.
                            parent.Reset(gameMenu);
                            ScreenManager.AddScreen(parent);
                        }
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Reactions only advance once the character has arrived, so a yes or no requested
            // during the arrival waits until then.
            if (yesState.HasValue && playerState == PlayerState.Arrived)
                switch (yesState.Value)
                {
                    case YesState.Finished:
                        if (!player.Done)
                            break;

                        player.SetWithoutRestart(stand);
                        yesState = null;
                        break;
                    case YesState.Start:
                        player.SetWithoutRestart(yes);
                        if (player.Done)
                            yesState = YesState.Finish;

                        break;
                    case YesState.Finish:
                        player.SetWithoutRestart(yesReverse);
                        if (player.Done)
                            yesState = YesState.Finished;

                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

            if (noState.HasValue && playerState == PlayerState.Arrived)
                switch (noState.Value)
                {
                    case NoState.Finished:
                        if (!player.Done)
                            break;

                        player.SetWithoutRestart(stand);
                        noState = null;
                        break;
                    case NoState.Start:
                        player.SetWithoutRestart(no);
                        if (player.Done)
                        {
                            // A fresh player restarts the no animation from its start, so Finish
                            // plays it a second time. Setting the same animation without a restart
                            // would leave it already done.
                            player = new AnimationPlayer(no);
                            noState = NoState.Finish;
                        }
                        break;
                    case NoState.Finish:
                        player.SetWithoutRestart(no);
                        if (player.Done)
                            noState = NoState.Finished;

                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
        }

        /// <summary>
        /// Draws a black backdrop, the grid window, the caret, every grid glyph, the name slots
        /// with their underscores, two vertical carets, and the character with its shadow.
        /// Everything is shifted by a vertical offset based on the grid's height.
        /// </summary>
        protected override void DrawScreen(DrawableGameMenu gameMenu)
        {
            if (position == Position.Zero)
                return;

            // Half the height difference from EuroStandard plus 3, so EuroStandard itself gets an
            // offset of 3. A grid 16 taller than EuroStandard gets 8 + 3 = 11.
            var offset = Math.Abs(EuroStandard.height - grid.height) / 2 + 3;

            // Draw the black background over the last screen.
            Draw(blankScreen.CurrentFrame, Position.Zero);

            var windowPosition = position;
            windowPosition.Y += offset;

            // Draws the window.
            WindowDrawer.Draw(DrawContext, windowPosition, grid.width, grid.height, true);

            const int x = -30;
            var y = 170 + offset;

            var gridPosition = new Position(-105, y - 33, 0);
            // The caret steps per column by grid.rows plus grid.caretX, and per row by
            // grid.columns plus grid.caretY, measured from the grid origin.
            var caretPosition = new Position(gridPosition.X + column * grid.rows - 6 + grid.caretX * column, gridPosition.Y - row * grid.columns - 11 + grid.caretY * row, 0);
            
            Draw(caret.CurrentFrame, caretPosition);

            var lX = gridPosition.X;
            var lY = gridPosition.Y;

            // Line up the diacritic correctly.
            var currentLetter = name[dashIndex] == 0 ? name[Math.Max(0, dashIndex - 1)] : name[dashIndex];

            // These loop variables shadow the caret fields of the same names within the loop.
            for (var column = 0; column < grid.columns; column++)
            {
                for (var row = 0; row < grid.rows; row++)
                {
                    // The pad is row-major with grid.columns entries per row, matching
                    // GetCurrentLetter.
                    var letter = grid.pad[row * grid.columns + column];
                    var color = NESColors.White;

                    // Special cases for Hirigana.
                    if (grid == Hirigana)
                    {
                        // Greys out the two diacritic cells in row 0 when the mark cannot apply to
                        // the letter it would modify. That letter is the slot at dashIndex, or the
                        // one before it when that slot is empty, as in HandlePlayerInput.
                        if (row == 0 && column == 22 && !CharacterGrid.CanAddDiacriticBankOne(currentLetter))
                        {
                            color = NESColors.Silver;
                        }

                        if (row == 0 && column == 24 && !CharacterGrid.CanAddDiacriticBankTwo(currentLetter))
                        {
                            color = NESColors.Silver;
                        }
                    }

                    var text = letter.ToString(CultureInfo.InvariantCulture);
                    // The cell spacing is 8 units per column and 16 per row, with Y falling as the
                    // row number rises.
                    var charPosition = GetCharPosition(text, lX, lY, row, column, 8, 16);

                    DrawText(uiContext.defaultFont, text, charPosition, color);
                }
            }

            // Empty '\0' slots are skipped here and get a steady underscore in the next loop. A
            // space written by revert is drawn as text and gets no underscore.
            for (var loop = 0; loop < name.Length; loop++)
            {
                var letter = name[loop];

                if (letter == 0)
                    continue;

                var text = letter.ToString(CultureInfo.InvariantCulture);
                var charPosition = GetCharPosition(text, x + 10 * loop, y, 1, 1);

                DrawText(uiContext.defaultFont, text, charPosition);
            }

            // Only the slot at dashIndex gets the blinking underscore, whether or not it holds a
            // letter.
            for (var loop = 0; loop < MaxChars; loop++)
            {
                if (dashIndex == loop)
                {
                    // Draw the blinking underscore under the character.
                    DrawText(uiContext.defaultFont, "_", new Position(x + 10 * loop, y - 3, 0), Color.White * blink);
                }
                else
                {
                    var letter = name[loop];

                    if (letter == 0)
                        DrawText(uiContext.defaultFont, "_", new Position(x + 10 * loop, y - 3, 0));
                }
            }

            DrawCaret(DrawContext, new Position(115, 40, 0), false, NESColors.ColumbiaBlue, true);
            DrawCaret(DrawContext, new Position(115, 143, 0), true, NESColors.ColumbiaBlue, true);

            var playerDrawPosition = playerPosition;
            // The offset minus 3 leaves the character unshifted for EuroStandard, and moves it
            // with the window for taller or shorter grids.
            playerDrawPosition.Y += (offset - 3);
            var shadowSprite = uiContext.definitions.characterShadow.shadowLayers[0].shadowSpriteRef;

            if (shadowSprite.ResolveBestEffort(out var sprite))
            {
                // Cut off the sides of the shadow to closer fit Alex.
                // The width of just the shadow is 28px.
                var source = new Microsoft.Xna.Framework.Rectangle(0, 0, 28, 5);
                var shadowPosition = new Position(playerDrawPosition.X - 13, playerDrawPosition.Y + 3, 0);

                // Draws the cropped, horizontally flipped shadow straight through the sprite
                // batch, 13 left of and 3 above or below the character's position as the Y axis
                // runs.
                DrawContext.SpriteBatch.Draw(sprite.texture, shadowPosition.ToDisplay,
                    source, Color.White, 0, Vector2.Zero, 1, Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally, 0);
            }

            var drawPlayerPosition = playerPosition;
            drawPlayerPosition.Y += (offset - 3);

            Draw(player.CurrentFrame, new Position(drawPlayerPosition.X, drawPlayerPosition.Y, 0), true);
        }

        /// <summary>
        /// Vertical carets use the reverse tags when facing left and the plain vertical tags
        /// otherwise; non-vertical carets use CaretTags. Only frame 0 of the chosen animation is
        /// drawn.
        /// </summary>
        private static void DrawCaret(CustomDrawContext drawContext, Position caretPosition, bool caretFacingLeft, Color caretColor, bool caretVertical)
        {
            var animation = drawContext.definitions.hud[caretVertical ? (caretFacingLeft ? CaretVerticalReverseTags : CaretVerticalTags) : CaretTags];

            animation.Frames[0].Draw(drawContext, caretPosition, caretFacingLeft, caretColor);
        }

        /// <summary>
        /// Centres the glyph in an 8-unit cell: a glyph 6 wide gives a center of (int)(4 - 3) = 1.
        /// It then adds lineSpacingX per column and subtracts lineSpacingY per row.
        /// </summary>
        private Position GetCharPosition(string text, int x, int y, int r = 1, int c = 1, int lineSpacingX = 0, int lineSpacingY = 0)
        {
            var size = uiContext.defaultFont.MeasureString(text);
            var center = (int)(4f - size.X / 2f);

            return new Position(x + lineSpacingX * c + center, y - lineSpacingY * r, 0);
        }

        /// <summary>
        /// Input is ignored while the character is walking on or off, so nothing can be edited
        /// during either walk.
        /// </summary>
        public override void HandleInput(GameMenu gameMenu, MultiInputState currentInput, MultiInputState lastInput)
        {
            if (playerState == PlayerState.WalkOff || playerState == PlayerState.WalkOn)
                return;

            HandlePlayerInput(currentInput, lastInput);
        }

        /// <summary>
        /// Each check below is an independent if, so several actions can apply in one frame. Cancel
        /// and confirm both end in Dismiss.
        /// </summary>
        private void HandlePlayerInput(MultiInputState currentInput, MultiInputState lastInput)
        {
            if (currentInput.IsMenuCancel(lastInput, playerIndex, out var inputIndex) || GlobalInput.Input.KeyWentDown(Keys.Escape))
            {
                CancelEditing();
            }

            if (currentInput.IsPlayerStart(lastInput, playerIndex, out inputIndex) || GlobalInput.Input.KeyWentDown(Keys.Enter))
            {
                FinishedEditing();
            }

            // Advance is tested with the inputIndex written by IsPlayerStart, while revert and
            // navigation use playerIndex.
            if (IsAdvanceCharacter(currentInput, lastInput, inputIndex))
            {
                // A pending erase prompt takes priority over the caret cell: the press clears
                // every slot to '\0' and puts the marquee text back.
                if (confirmEraseName)
                {
                    for (var i = 0; i < name.Length; i++)
                    {
                        name[i] = default(char);
                    }

                    dashIndex = 0;
                    dialogueManager.Clear();
                    dialogueManager.Add(new Engine.Dialogue()
                    {
                        line = uiContext.loc.GetSingleString(Symbols.NameYourCharacter)
                    });
                    PlayerSaysYes();
                    confirmEraseName = false;
                    uiContext.audioPlayer.PlayCueGlobal(CueName.NavPositiveSound);
                }
                else if (row == grid.aheadRow && column == grid.commandCol)
                {
                    dashIndex++;

                    if (dashIndex >= MaxChars)
                        dashIndex = default(int);

                    uiContext.audioPlayer.PlayCueGlobal(CueName.NavPositiveSound);
                }
                else if (row == grid.backRow && column == grid.commandCol)
                {
                    // Back moves dashIndex backward, wrapping from 0 to 5.
                    dashIndex--;

                    if (dashIndex < 0)
                        dashIndex = MaxChars - 1;

                    uiContext.audioPlayer.PlayCueGlobal(CueName.NavNegativeSound);
                }
                else if (row == grid.eraseRow && column == grid.commandCol)
                {
                    dialogueManager.Clear();
                    dialogueManager.Add(new Engine.Dialogue()
                    {
                        line = uiContext.loc.GetSingleString(Symbols.EraseName)
                    });
                    confirmEraseName = true;
                    PlayerSaysYes();

                    uiContext.audioPlayer.PlayCueGlobal(CueName.NavPositiveSound);
                }
                else if (row == grid.endRow && column == grid.commandCol)
                {
                    FinishedEditing();

                    uiContext.audioPlayer.PlayCueGlobal(CueName.NavPositiveSound);
                }
                else
                {
                    var letter = GetCurrentLetter(grid.columns);

                    if (grid == Hirigana)
                    {
                        // A diacritic modifies the slot at dashIndex, or the previous slot when
                        // that one is empty. For example, with a letter in slot 0 and dashIndex 1
                        // empty, the mark changes slot 0. dashIndex does not move.
                        var index = name[dashIndex] == 0 ? Math.Max(0, dashIndex - 1) : dashIndex;
                        var currentLetter = name[index];

                        // This value and the one in the next branch are the two mark glyphs shown
                        // in the comments. If the mark cannot combine with the current letter,
                        // only the no reaction plays.
                        if (letter == 12443) // ゛
                        {
                            var result = CharacterGrid.TryAddDiacriticBankOne(currentLetter, out var newLetter);

                            if (result)
                            {
                                name[index] = newLetter;
                                PlayerSaysYes();
                                uiContext.audioPlayer.PlayCueGlobal(CueName.NavPositiveSound);
                            }
                            else
                            {
                                PlayerSaysNo();
                                uiContext.audioPlayer.PlayCueGlobal(CueName.NavNegativeSound);
                            }
                        }
                        else if (letter == 12444) // ゜
                        {
                            var result = CharacterGrid.TryAddDiacriticBankTwo(currentLetter, out var newLetter);

                            if (result)
                            {
                                name[index] = newLetter;
                                PlayerSaysYes();
                                uiContext.audioPlayer.PlayCueGlobal(CueName.NavPositiveSound);
                            }
                            else
                            {
                                PlayerSaysNo();
                                uiContext.audioPlayer.PlayCueGlobal(CueName.NavNegativeSound);
                            }
                        }
                        else
                        {
                            // Ordinary letters write at dashIndex and then advance. The index is
                            // clamped at 5 rather than wrapped, so typing past the end keeps
                            // overwriting the last slot.
                            name[dashIndex] = letter;
                            dashIndex++;

                            if (dashIndex >= MaxChars)
                                dashIndex = MaxChars - 1;

                            PlayerSaysYes();
                            uiContext.audioPlayer.PlayCueGlobal(CueName.NavPositiveSound);
                        }
                    }
                    else
                    {
                        name[dashIndex] = letter;
                        dashIndex++;

                        if (dashIndex >= MaxChars)
                            dashIndex = MaxChars - 1;

                        PlayerSaysYes();
                        uiContext.audioPlayer.PlayCueGlobal(CueName.NavPositiveSound);
                    }
                }
            }

            if (IsRevertCharacter(currentInput, lastInput, playerIndex))
            {
                // Revert cancels a pending erase prompt instead of touching the name.
                if (confirmEraseName)
                {
                    dialogueManager.Clear();
                    dialogueManager.Add(new Engine.Dialogue()
                    {
                        line = uiContext.loc.GetSingleString(Symbols.NameYourCharacter)
                    });
                    PlayerSaysNo();
                    confirmEraseName = false;
                }
                else
                {
                    // The slot becomes a space rather than '\0', so it stays visible as blank
                    // text. dashIndex then steps back and stops at 0.
                    name[dashIndex] = Space;
                    dashIndex--;

                    if (dashIndex < 0)
                        dashIndex = 0;

                    PlayerSaysNo();
                }

                uiContext.audioPlayer.PlayCueGlobal(CueName.NavNegativeSound);
            }

            if (currentInput.IsMenuLeft(lastInput, playerIndex))
            {
                // Moves left and skips blank cells. Past column 0, the caret wraps to the command
                // column on rows below row 1, or to the last column on rows 0 and 1. Row 1, column
                // 25 is a stop even when blank.
                do
                {
                    --column;

                    if (column < 0)
                        column = row > 1 ? grid.commandCol : grid.columns - 1;
                }
                while (GetCurrentLetter(grid.columns) == Space && (row != 1 || column != 25));

                uiContext.audioPlayer.PlayCueGlobal(CueName.NavPositiveSound);
            }


            if (currentInput.IsMenuRight(lastInput, playerIndex))
            {
                uiContext.audioPlayer.PlayCueGlobal(CueName.NavPositiveSound);
                // Moves right and skips blank cells the same way, wrapping to 0 past the last
                // column or, on rows below row 1, past the command column.
                do
                {
                    ++column;

                    if (column >= grid.columns || (row > 1 && column > grid.commandCol))
                        column = 0;
                }
                while (GetCurrentLetter(grid.columns) == Space && (row != 1 || column != 25));
            }

            if (currentInput.IsMenuUp(lastInput, playerIndex))
            {
                // Moving up past row 0 switches to the previous grid and lands on its last row.
                do
                {
                    --row;

                    if (row < 0)
                    {
                        var oldGridType = grid;

                        PreviousCharacterGrid();

                        var currentGridType = grid;

                        // Align diacritic properly.
                        if (currentGridType == Hirigana && column >= 10)
                            column++;

                        if (oldGridType == Hirigana && column >= 10)
                            column--;

                        row = grid.rows - 1;
                        // Clamps the caret to the new grid's width after any shift.
                        column = Math.Min(grid.columns - 1, column);
                    }

                    // Rows past row 1 only reach up to the command column. Unlike horizontal
                    // moves, vertical moves skip every blank cell, with no exception.
                    if (row > 1 && column > grid.commandCol)
                        column = grid.commandCol;
                }
                while(GetCurrentLetter(grid.columns) == Space);

                uiContext.audioPlayer.PlayCueGlobal(CueName.NavPositiveSound);
            }

            if (currentInput.IsMenuDown(lastInput, playerIndex))
            {
                // Moving down past the last row switches to the next grid and lands on row 0, with
                // the same column shift and clamps as moving up.
                do
                {
                    ++row;

                    if (row >= grid.rows)
                    {
                        var oldGridType = grid;

                        NextCharacterGrid();

                        var currentGridType = grid;

                        // Align diacritic properly.
                        if (currentGridType == Hirigana && column >= 10)
                            column++;

                        if (oldGridType == Hirigana && column >= 10)
                            column--;

                        row = default(int);
                        column = Math.Min(grid.columns - 1, column);
                    }

                    if (row > 1 && column > grid.commandCol)
                        column = grid.commandCol;
                }
                while (GetCurrentLetter(grid.columns) == Space);

                uiContext.audioPlayer.PlayCueGlobal(CueName.NavPositiveSound);
            }

            // Next and previous switch the grid directly and reset the caret to row 0, column 0
            // without skipping blanks.
            if (currentInput.IsMenuNext(lastInput, playerIndex))
            {
                NextCharacterGrid();

                row = default(int);
                column = default(int);

                uiContext.audioPlayer.PlayCueGlobal(CueName.NavPositiveSound);
            }

            if (currentInput.IsMenuPrev(lastInput, playerIndex))
            {
                PreviousCharacterGrid();

                row = default(int);
                column = default(int);

                uiContext.audioPlayer.PlayCueGlobal(CueName.NavPositiveSound);
            }
        }

        /// <summary>
        /// Advance is the jump button and revert is the kick button; each counts only on the press,
        /// checked against lastState.
        /// </summary>
        private static bool IsAdvanceCharacter(MultiInputState currentState, MultiInputState lastState, PlayerIndex playerIndex)
        {
            return currentState
                .PlayerInputByIndex(lastState, playerIndex)
                .WentDown(PlayerButton.Jump);
        }

        private static bool IsRevertCharacter(MultiInputState currentState, MultiInputState lastState, PlayerIndex playerIndex)
        {
            return currentState
                .PlayerInputByIndex(lastState, playerIndex)
                .WentDown(PlayerButton.Kick);
        }

        /// <summary>
        /// Cycles the grids in reverse order: EuroStandard, then Hirigana, then EuroSpecial, then
        /// back to EuroStandard.
        /// </summary>
        private void PreviousCharacterGrid()
        {
            if (grid == EuroStandard)
            {
                grid = Hirigana;
                return;
            }

            if (grid == Hirigana)
            {
                grid = EuroSpecial;
                return;
            }

            if (grid == EuroSpecial)
            {
                grid = EuroStandard;
            }
        }

        /// <summary>
        /// Cycles the grids forward: EuroStandard, then EuroSpecial, then Hirigana, then back to
        /// EuroStandard.
        /// </summary>
        private void NextCharacterGrid()
        {
            if (grid == EuroStandard)
            {
                grid = EuroSpecial;
                return;
            }

            if (grid == EuroSpecial)
            {
                grid = Hirigana;
                return;
            }

            if (grid == Hirigana)
            {
                grid = EuroStandard;
            }
        }

        /// <summary>
        /// Starting one reaction clears the other, so only one of yesState and noState runs at a
        /// time.
        /// </summary>
        private void PlayerSaysNo()
        {
            noState = NoState.Start;
            yesState = null;
        }

        private void PlayerSaysYes()
        {
            yesState = YesState.Start;
            noState = null;
        }

        /// <summary>
        /// Saves the name, then starts the walk off. The screen itself only exits later, once
        /// UpdateScreen reaches Gone.
        /// </summary>
        private void FinishedEditing()
        {
            dialogueManager.Clear();

            // Removes empty '\0' slots anywhere in the buffer and trims spaces from both ends. For
            // example, the slots B, O, space, '\0', '\0', '\0' give "BO", while spaces between
            // letters are kept.
            var newName = new string(name).Replace("\0", string.Empty).Trim(Space);

            if (gameStateToStoreNames != null)
            {
                gameStateToStoreNames.SetCustomName(characterTypeToStoreNameFor, newName);
            }
            else
            {
                uiContext.localSettings.playerName = newName;
                // Without a game state, the name goes into local settings, which are written to
                // file right away.
                uiContext.localSettings.WriteToFile();
            }

            uiContext.audioPlayer.PlayCueGlobal(CueName.NavSelectSound);

            Dismiss();
        }

        private void CancelEditing()
        {
            uiContext.audioPlayer.PlayCueGlobal(CueName.NavNegativeSound);

            Dismiss();
        }

        /// <summary>
        /// Restarts the walk animation only if the current animation is still running, then hands
        /// control to WalkOff in UpdateScreen.
        /// </summary>
        private void Dismiss()
        {
            if (!player.Done)
            {
                player = new AnimationPlayer(walk);
            }
            playerState = PlayerState.WalkOff;
        }

        /// <summary>
        /// Row-major lookup into the active grid's pad. For example, row 2, column 3 in a 26-column
        /// grid reads pad[55].
        /// </summary>
        private char GetCurrentLetter(int columns)
        {
            return grid.pad[row * columns + column];
        }

        /// <summary>
        /// When the screen is removed from a lobby parent, it calls CallProvie on that lobby.
        /// </summary>
        public override void OnRemoved()
        {
            var lobbyScreen = parent as LobbyScreen;
                
            if (lobbyScreen != null)
                lobbyScreen.CallProvie();
        }

        public override bool IsAPureLocalScreen => true;
    }
}
