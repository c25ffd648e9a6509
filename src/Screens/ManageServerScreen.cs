/*
 * Runs a popup editor that adds a server to the locally saved server list, or edits one already in
 * it. Typed characters come from GlobalInput's character input, which the constructor starts.
 * HandleInput applies each character to whichever of two fixed-size char buffers serverLine
 * selects: a 20-cell name, or a 15-cell host laid out as four three-digit groups with dots between
 * them. dashIndex is the caret shared by both buffers, and DrawScreen underlines every cell and
 * blinks the underscore under the caret. Enter on the host line checks both fields, saves the list
 * and closes the screen.
 */
using System;
using System.Globalization;
using System.Net;
using System.Text;
using Common;
using fwd.p2p;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Pixel3D;
using RCRU.Configuration;
using RCRU.Engine;
using RCRU.Engine.LocalData;
using RCRU.Engine.UI;
using RCRU.Screens.Modals;

namespace RCRU.Screens
{
    internal class ManageServerScreen : LocalScreen, IAmModal
    {
        private enum ServerLine : byte
        {
            FriendlyName,
            Host,
        }

        /// <summary>
        /// Empty host template: 15 cells with dots fixed at indices 3, 7 and 11, the same layout
        /// the constructor builds for an existing IPv4 address.
        /// </summary>
        private const string NewHost = "   .   .   .   ";
        private const int Width = 250;
        private const int Height = 70;
        private const int MaxNameLength = 20;

        private const char DotChar = '.';
        private const char SpaceChar = ' ';
        private const string DashStr = "_";

        /// <summary>
        /// Loaded in the constructor and saved back once an Enter on the host line is accepted.
        /// </summary>
        private readonly LocalServerList serverList;
        /// <summary>
        /// Null when adding a server; otherwise the entry whose fields are overwritten on save. It
        /// also switches the title between the add and edit strings.
        /// </summary>
        private readonly ServerEntry existing;

        /// <summary>
        /// Selects the buffer that editing keys act on; it starts at FriendlyName, the enum's
        /// default.
        /// </summary>
        private ServerLine serverLine;

        /// <summary>
        /// Both buffers are edited in place. A '\0' cell has never been written to; such cells are
        /// skipped when drawn and removed when saved.
        /// </summary>
        private readonly char[] friendlyName;
        private readonly char[] host;

        /// <summary>
        /// Caret cell in the active buffer. The edit handlers keep it between 0 and GetMaxChars() -
        /// 1, step it over dot cells on the host line, and reset it to 0 when the line changes.
        /// </summary>
        private int dashIndex;

        public ManageServerScreen(UIContext uiContext, RCRUGame game, ServerEntry existing = null)
            : base(uiContext, game)
        {
            this.serverList = LocalServerList.Load(
                uiContext.definitions,
                uiContext.localSettings.language,
                Symbols.Local,
                false);
            // The entry is looked up in the freshly loaded list by both host and name, so edits
            // land on an object that Save writes out; if no match is found, the passed object
            // itself is kept.
            this.existing = existing == null ? null : this.serverList.Find(e => e.host == existing.host && e.friendlyName == existing.friendlyName) ?? existing;

            this.IsPopup = true;

            this.blinkEnabled = true;
            this.blinkOnFor = TimeSpan.FromSeconds(0.4);
            this.blinkOffFor = TimeSpan.FromSeconds(0.4);

            if (existing != null)
            {
                // The name is padded with spaces to 20 cells; PadRight never shortens a longer
                // name.
                this.friendlyName = existing.friendlyName.PadRight(MaxNameLength, ' ').ToCharArray();

                var hostIP = IPAddress.Parse(existing.host);
                var bytes = hostIP.GetAddressBytes();
                var s = new StringBuilder();

                for (var i = 0; i < bytes.Length; i++)
                {
                    var str = bytes[i].ToString().PadLeft(3, ' ');
                    s.Append(str);

                    if (i < bytes.Length - 1)
                        s.Append(DotChar);
                }

                this.host = s.ToString().ToCharArray();
            }
            else
            {
                // A new name starts as 20 '\0' cells, which DrawScreen leaves blank.
                this.friendlyName = new char[MaxNameLength];
                this.host = NewHost.ToCharArray();
            }

            this.ShowMessage(Symbols.ServerFriendlyNameInstruction);

            // Character input stays on until OnFinished runs, which happens when Escape or a
            // successful save closes the screen.
            OnStart();
        }

        private void ShowMessage(string symbol)
        {
            // Replaces whatever instruction or error is currently shown with one localized line
            // that does not expire.
            this.dialogueManager.Clear();
            this.dialogueManager.Add(new Dialogue
            {
                actor = null,
                addPeriod = false,
                addQuotes = false,
                expires = false,
                ignoreIfLineLastSpoken = false,
                line = this.uiContext.loc.GetSingleString(symbol),
                name = null,
                nameIsInLine = false,
                suffix = null
            });
        }

        protected override void DrawScreen(DrawableGameMenu gameMenu)
        {
            // The 250 by 70 window is centred horizontally on x = 0; the title is centred in the
            // window's rectangle after it is moved 8 units down.
            var pos = new Position(-Width / 2, 150, 0);

            WindowDrawer.Draw(this.DrawContext, pos, Width, Height, blur:true);

            var centerDisplayPos = pos.ToDisplay;

            var titleBackgroundRect = new Rectangle((int)centerDisplayPos.X, (int)centerDisplayPos.Y, Width, Height);

            titleBackgroundRect.Y += 8;
            titleBackgroundRect.Height -= 8;

            this.DrawContext.DrawAlignedString(
                this.uiContext.defaultFont,
                existing == null ? 
                    this.uiContext.loc.GetSingleStringUppercase(Symbols.AddServer) : 
                    this.uiContext.loc.GetSingleStringUppercase(Symbols.EditServer),
                titleBackgroundRect,
                CustomDrawContext.Alignment.Center,
                NESColors.ColumbiaBlue);

            // Labels start 8 units inside the window's left edge at -125; the name row sits at y =
            // 128 and the host row 16 units lower, at 112.
            var labelPos = new Position(-125 + 8, 128, 0);

            // Name:
            var nameStr = this.uiContext.loc.GetSingleString(Symbols.Name);
            this.DrawText(this.uiContext.defaultFont, nameStr + ":", labelPos, NESColors.Silver);

            // Host:
            nameStr = this.uiContext.loc.GetSingleString(Symbols.Host);
            this.DrawText(this.uiContext.defaultFont, nameStr + ":", new Position(labelPos.X, labelPos.Y - 16, 0), NESColors.Silver);

            for (var i = 0; i < this.friendlyName.Length; i++)
            {
                var chr = this.friendlyName[i];

                if (chr == '\0')
                    continue;

                var chrStr = chr.ToString(CultureInfo.InvariantCulture);
                // Cell i starts at x = -82 + 10i; GetCharPosition shifts each glyph so it is
                // centred in an 8-unit span inside its cell.
                var charPos = this.GetCharPosition(chrStr, -82 + 10 * i, 128);
                this.DrawText(this.uiContext.defaultFont, chrStr, charPos);
            }

            for (var i = 0; i < MaxNameLength; i++)
            {
                // The underscore under the caret on the active line is multiplied by this.blink,
                // the base screen's blink value, enabled in the constructor with 0.4 s on and off
                // times. Other underscores are drawn plain, one unit below the text row.
                if (this.dashIndex == i && this.serverLine == ServerLine.FriendlyName)
                {
                    this.DrawText(this.uiContext.defaultFont, DashStr, new Position(-82 + 10 * i, 127, 0), Color.White * this.blink);
                }
                else
                {
                    this.DrawText(this.uiContext.defaultFont, DashStr, new Position(-82 + 10 * i, 127, 0));
                }
            }

            for (var i = 0; i < this.host.Length; i++)
            {
                var chr = this.host[i];

                if (chr == '\0')
                    continue;

                var chrStr = chr.ToString(CultureInfo.InvariantCulture);
                var charPos = this.GetCharPosition(chrStr, -82 + 10 * i, 112);
                this.DrawText(this.uiContext.defaultFont, chrStr, charPos);
            }

            // This loop reads host directly for 15 cells and draws no underscore under dot cells,
            // so each group shows three blanks.
            for (var i = 0; i < 15; i++)
            {
                var isDot = (this.host[i] == DotChar);

                if (isDot == false)
                {
                    if (this.dashIndex == i && this.serverLine != ServerLine.FriendlyName)
                    {
                        this.DrawText(this.uiContext.defaultFont, DashStr, new Position(-82 + 10 * i, 111, 0), Color.White * this.blink);
                    }
                    else
                    {
                        this.DrawText(this.uiContext.defaultFont, DashStr, new Position(-82 + 10 * i, 111, 0));
                    }
                }
            }
        }

        private static void OnStart()
        {
            GlobalInput.Input.StartCharacterInput();
        }

        private static void OnFinished()
        {
            GlobalInput.Input.EndCharacterInput();
        }

        public override void HandleInput(GameMenu gameMenu, fwd.rollback.MultiInputState currentInput, fwd.rollback.MultiInputState lastInput)
        {
            base.HandleInput(gameMenu, currentInput, lastInput);

            char chr;

            // Drains queued characters one at a time; several branches return early and read no
            // further characters in this call. maxChars and textBuffer are fetched afresh for each
            // character because a line switch changes them.
            while ((chr = GlobalInput.Input.GetNextCharacter()) != '\0')
            {
                var maxChars = this.GetMaxChars();
                var textBuffer = this.GetTextBuffer();
                // 27 is Escape: the screen closes without saving and character input is ended.
                if (chr == 27)
                {
                    this.uiContext.audioPlayer.PlayCueGlobal(CueName.NavNegativeSound);
                    this.ExitScreen();
                    OnFinished();
                }

                // Up, Down and Tab all just toggle between the two lines, since there are only
                // two, and the caret goes back to the first cell.
                if (chr == GlobalInput.SignalChar.ArrowDown || chr == GlobalInput.SignalChar.ArrowUp || chr == '\t')
                {
                    this.dashIndex = 0;

                    switch (serverLine)
                    {
                        case ServerLine.FriendlyName:
                            this.serverLine = ServerLine.Host;
                            this.ShowMessage(Symbols.ServerHostInstruction);
                            break;
                        case ServerLine.Host:
                            this.serverLine = ServerLine.FriendlyName;
                            this.ShowMessage(Symbols.ServerFriendlyNameInstruction);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                else if (chr == '\r')
                {
                    // Enter on the name line only moves on to the host line; on the host line it
                    // validates both fields and saves.
                    switch (serverLine)
                    {
                        case ServerLine.FriendlyName:
                            this.uiContext.audioPlayer.PlayCueGlobal(CueName.NavPositiveSound);
                            this.serverLine = ServerLine.Host;
                            this.dashIndex = 0;
                            this.ShowMessage(Symbols.ServerHostInstruction);
                            break;
                        case ServerLine.Host:
                            var hostStr = System.Text.RegularExpressions.Regex.Replace(new string(this.host).Replace("\0", string.Empty).Replace(" ", ""), @"\b0+(\d)", "$1");
                            var friendlyStr = new string(this.friendlyName).Replace("\0", string.Empty).Trim(SpaceChar);
                            // A name made only of blanks or unfilled cells is rejected with a
                            // message, and the screen stays open for correction.
                            if (string.IsNullOrWhiteSpace(friendlyStr))
                            {
                                this.uiContext.audioPlayer.PlayCueGlobal(CueName.NavNegativeSound);
                                this.ShowMessage(Symbols.MissingServerName);
                                return;
                            }
                            IPAddress ip;
                            if (!IPAddress.TryParse(hostStr, out ip))
                            {
                                this.uiContext.audioPlayer.PlayCueGlobal(CueName.NavNegativeSound);
                                this.ShowMessage(Symbols.InvalidHostAddress);
                                return;
                            }
                            // The saved host is the parsed address's own text form, not hostStr.
                            var ipStr = ip.ToString();

                            if (this.existing == null)
                            {
                                // A new entry is inserted at index Count - 1, just ahead of the
                                // list's current last entry; this needs a non-empty list, because
                                // Insert throws for index -1.
                                this.serverList.Insert(
                                    this.serverList.Count - 1,
                                    new ServerEntry(
                                        this.game.definitions,
                                        this.game.gameStateManager.GameState.language)
                                    {
                                        friendlyName = friendlyStr,
                                        host = ipStr
                                    });

                                this.serverList.Save(this.game.definitions, this.game.gameStateManager.GameState.language);
                            }
                            else
                            {
                                // Editing changes the matched entry in place, so saving the list
                                // writes the new values.
                                this.existing.friendlyName = friendlyStr;
                                this.existing.host = ipStr;
                                this.serverList.Save(this.game.definitions, this.game.gameStateManager.GameState.language);
                            }

                            this.uiContext.audioPlayer.PlayCueGlobal(CueName.NavSelectSound);
                            this.ExitScreen();
                            OnFinished();
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                else if (chr == GlobalInput.SignalChar.ArrowLeft)
                {
                    // Left moves back one cell, hops over a dot on the host line, and clamps at 0;
                    // for example, from 4 it reaches the dot at 3 and lands on 2.
                    this.dashIndex--;
                    if (this.dashIndex > 0 && textBuffer == this.host && textBuffer[this.dashIndex] == DotChar)
                        this.dashIndex--;
                    if (this.dashIndex < 0)
                        this.dashIndex = 0;
                    this.uiContext.audioPlayer.PlayCueGlobal(CueName.NavPositiveSound);
                    return;
                }
                else if (chr == GlobalInput.SignalChar.ArrowRight)
                {
                    // Right mirrors Left: from 2 it reaches the dot at 3 and moves on to 4. The
                    // bound test comes before the dot test so index maxChars is never read, and
                    // the result is clamped to the last cell.
                    this.dashIndex++;
                    if (this.dashIndex < maxChars && textBuffer == this.host && textBuffer[this.dashIndex] == DotChar)
                        this.dashIndex++;
                    if (this.dashIndex >= maxChars)
                        this.dashIndex = maxChars - 1;
                    this.uiContext.audioPlayer.PlayCueGlobal(CueName.NavPositiveSound);
                    return;
                }
                else if (chr == 8)
                {
                    // Backspace steps back and blanks that cell. At the last cell holding a
                    // character it blanks in place without moving, so with the caret on cell 19
                    // holding 'x', only that 'x' is cleared. Cleared cells become spaces, not
                    // '\0', and are trimmed at save.
                    if (this.dashIndex < maxChars - 1 || textBuffer[this.dashIndex] == SpaceChar)
                        this.dashIndex--;
                    if (textBuffer == this.host && this.dashIndex > 0 && textBuffer[this.dashIndex] == DotChar)
                        this.dashIndex--;
                    if (this.dashIndex < 0)
                        this.dashIndex = 0;
                    textBuffer[this.dashIndex] = SpaceChar;
                    this.uiContext.audioPlayer.PlayCueGlobal(CueName.NavNegativeSound);
                    return;
                }
                else if (chr == GlobalInput.SignalChar.Home)
                {
                    this.uiContext.audioPlayer.PlayCueGlobal(CueName.NavPositiveSound);
                    this.dashIndex = 0;
                }
                else if (chr == GlobalInput.SignalChar.Delete)
                {
                    // Delete at the last cell just blanks it; anywhere else, every later cell
                    // moves one place left and the last cell becomes a space.
                    if (this.dashIndex == textBuffer.Length - 1)
                    {
                        textBuffer[this.dashIndex] = SpaceChar;
                    }
                    else
                    {
                        for (var i = this.dashIndex; i < textBuffer.Length - 1; i++)
                        {
                            var nextChar = textBuffer[i + 1];
                            if (textBuffer == this.host && textBuffer[i] == DotChar)
                                continue;

                            if (textBuffer == this.host && nextChar == DotChar)
                                textBuffer[i] = textBuffer[i + 2];
                            else
                                textBuffer[i] = nextChar;
                        }

                        textBuffer[textBuffer.Length - 1] = SpaceChar;
                    }
                    this.uiContext.audioPlayer.PlayCueGlobal(CueName.NavNegativeSound);
                }
                else if (chr >= 32)
                {
                    // Host cells accept only ASCII digits; name characters must appear in
                    // ValidCharacters.characters, which Array.BinarySearch requires to be sorted
                    // in ascending order.
                    if (textBuffer == this.host)
                    {
                        if (IsDigit(chr) == false)
                        {
                            this.uiContext.audioPlayer.PlayCueGlobal(CueName.NavNegativeSound);
                            return;
                        }
                    }
                    else
                    {
                        if (Array.BinarySearch(ValidCharacters.characters, chr) < 0)
                        {
                            this.uiContext.audioPlayer.PlayCueGlobal(CueName.NavNegativeSound);
                            return;
                        }
                    }
                    
                    // The character overwrites the caret cell rather than inserting. The caret
                    // then skips a following dot and stops at the last cell, so further typing
                    // there keeps overwriting that cell.
                    textBuffer[this.dashIndex] = chr;
                    this.dashIndex++;
                    if (textBuffer == this.host && this.dashIndex < maxChars && textBuffer[this.dashIndex] == DotChar)
                        this.dashIndex++;
                    if (this.dashIndex >= maxChars)
                        this.dashIndex = maxChars - 1;
                    this.uiContext.audioPlayer.PlayCueGlobal(CueName.TextBlipSound);
                }
            }
        }

        private static bool IsDigit(char value)
        {
            return (value >= '0' && value <= '9');
        }

        private char[] GetTextBuffer()
        {
            switch (this.serverLine)
            {
                case ServerLine.FriendlyName:
                    return this.friendlyName;
                case ServerLine.Host:
                    return this.host;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private int GetMaxChars()
        {
            switch (this.serverLine)
            {
                case ServerLine.FriendlyName:
                    return MaxNameLength;
                case ServerLine.Host:
                    // 15 is the length of the dotted layout of four three-cell groups and three
                    // dots.
                    return 15;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private Position GetCharPosition(string text, int x, int y, int row = 1, int column = 1, int lineSpacingX = 0, int lineSpacingY = 0)
        {
            var length = this.uiContext.defaultFont.MeasureString(text).X;

            // deltaX centres the glyph in an 8-unit span; for example, a glyph 6 units wide gets
            // deltaX = 1. With the default row, column and spacing the other terms are zero, so
            // only x is shifted.
            var deltaX = (int)(4.0f - length / 2.0f);

            return new Position(x + lineSpacingX * column + deltaX, y - lineSpacingY * row, 0);
        }

        public override bool IsAPureLocalScreen
        {
            get { return true; }
        }
    }
}
