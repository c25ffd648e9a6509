/*
 * Turns the dialogue provider's current line, and an optional sub line, into typed-out text on
 * screen. Update copies the provider's ticks, typing flag and index, rebuilds each DialogueLine's
 * buffer when the current dialogue changes, and advances each line with TickLine, playing a blip
 * whenever the typed length changes. Draw runs after Update and uses those copied fields. It wraps
 * the full buffer, cuts it to the typed length, and grows multi-line text upward.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Pixel3D;
using RCRU.Engine;
using RCRU.Engine.UI;
using Common;
using Point = Microsoft.Xna.Framework.Point;

namespace RCRU.Screens
{
    public class DialogueLine
    {
        /// <summary>
        /// Number of characters typed so far. While typing, DrawDialogLine reads this unless the
        /// provider's index has already passed the end of the buffer.
        /// </summary>
        public int targetLength;
        /// <summary>
        /// The length at the last blip, so Tap plays at most one blip per change in length.
        /// </summary>
        public int lastTappedLength;
        /// <summary>
        /// The full composed text: name, separator, quotes, line, suffix and period.
        /// </summary>
        public StringBuilder sourceBuffer = new StringBuilder();
    }

    public class DialogueDrawer
    {
        private const string TextPrefix = ": ";
        private const string Space = " ";
        private const string Quote = "\"";

        private readonly DialogueLine primary = new DialogueLine();
        private readonly DialogueLine secondary = new DialogueLine();

        /// <summary>
        /// Dialogue the buffers were last built from. Update compares the provider's current line
        /// against it to decide whether to rebuild.
        /// </summary>
        private Dialogue currentDialog;

        private int ticks;
        private bool finishedTyping;
        private int index;
        private byte typeSpeed;

        public void Update(byte typeSpeed, IAudioPlayer audioPlayer, bool audible, IDialogueProvider dialogueManager, Definitions definitions, Language language)
        {
            ticks = dialogueManager.Ticks;
            finishedTyping = dialogueManager.FinishedTyping;
            index = dialogueManager.Index;

            var dialog = dialogueManager.CurrentLine;
            if (finishedTyping && !dialogueManager.HasPendingDialog)
            {
                // Clearing resets currentDialog, so a line that is still current gets rebuilt just
                // below.
                Clear();
            }
            // Buffers are rebuilt when the line changes, or when the same line is flagged
            // ignoreIfLineLastSpoken. A null line leaves the buffers as they are but stores null,
            // and Draw then shows nothing.
            if (dialog == null || !dialog.Equals(currentDialog) || (dialog.Equals(currentDialog) && currentDialog.ignoreIfLineLastSpoken))
            {
                SetDialogue(dialog, primary, definitions, language);
                if (dialog != null && dialog.sub != null)
                {
                    SetDialogue(dialog.sub, secondary, definitions, language);
                }
                currentDialog = dialog;
            }

            // The expiry threshold depends on typeSpeed. A value of −1 turns off expiry in
            // TickLine.
            int phraseExpirationTicks = dialogueManager.GetPhraseExpirationTicks(typeSpeed);
            if (dialog != null)
            {
                TickLine(audioPlayer, dialogueManager, primary, dialog, phraseExpirationTicks, audible);
            }
            if (dialog != null && dialog.sub != null)
            {
                TickLine(audioPlayer, dialogueManager, secondary, dialog.sub, phraseExpirationTicks, audible);
            }
        }

        private void TickLine(IAudioPlayer audioPlayer, IDialogueProvider dialogueManager, DialogueLine dialogueLine, 
                              Dialogue dialogue, int phraseExpirationTicks, bool audible)
        {
            // An empty buffer means nothing was built or the line already expired, so there is
            // nothing to type or tap.
            if (dialogueLine.sourceBuffer.Length == 0)
            {
                return;
            }
            
            if (finishedTyping)
            {
                // Once typing is finished, an expiring line is emptied after the ticks pass the
                // threshold. DrawDialogLine then has nothing to draw.
                if (dialogue.expires && phraseExpirationTicks > -1 && ticks > phraseExpirationTicks)
                {
                    dialogueLine.sourceBuffer.Length = 0;
                    dialogueLine.targetLength = 0;
                    return;
                }
            }
            else
            {
                // When the index has reached or passed the buffer's end, the line is fully typed.
                // targetLength is reset to 0 because DrawDialogLine then uses the whole buffer.
                if (dialogueManager.Index >= dialogueLine.sourceBuffer.Length)
                {
                    Tap(audioPlayer, dialogueLine, dialogueManager.Index, audible);
                    dialogueLine.targetLength = 0;
                    return;
                }
                dialogueLine.targetLength = dialogueManager.Index;
                // At index 0 nothing is typed yet, so there is no blip.
                if (dialogueLine.targetLength == 0)
                {
                    return;
                }
                Tap(audioPlayer, dialogueLine, dialogueManager.Index, audible);
            }
        }

        private void SetDialogue(Dialogue next, DialogueLine line, Definitions definitions, Language language)
        {
            if (next == null)
            {
                return;
            }
            // Also resets currentDialog and targetLength. Update sets currentDialog after
            // building.
            ClearLine(line);
            // With name "Alex" and line "Hi", the result is "Alex: Hi". If nameIsInLine is set, a
            // space replaces ": ". With addQuotes it becomes Alex: "Hi".
            if (!string.IsNullOrWhiteSpace(next.name))
            {
                line.sourceBuffer.Append(next.name);
                if (!next.nameIsInLine)
                {
                    line.sourceBuffer.Append(TextPrefix);
                }
                else
                {
                    line.sourceBuffer.Append(Space);
                }
            }

            if (next.addQuotes)
            {
                line.sourceBuffer.Append(Quote);
            }

            line.sourceBuffer.Append(next.line);

            if (!string.IsNullOrWhiteSpace(next.suffix))
            {
                line.sourceBuffer.Append(Space);
                line.sourceBuffer.Append(next.suffix);
            }

            if (next.addPeriod)
            {
                // The period is the localized string for the given language, and it goes inside
                // the closing quote.
                line.sourceBuffer.Append(definitions.GetSingleString(Symbols.Period, language));
            }

            if (next.addQuotes)
            {
                line.sourceBuffer.Append(Quote);
            }
        }

        public void Draw(CustomDrawContext drawContext, Camera camera, Position position, Language language)
        {
            var dialog = currentDialog;
            if (dialog == null)
            {
                return;
            }

            DrawDialogLine(drawContext, camera, primary, position, dialog, language);
            if (dialog.sub != null)
            {
                // The sub line is offset by one font line spacing from the primary line.
                position.Y -= drawContext.defaultFont.LineSpacing;
                DrawDialogLine(drawContext, camera, secondary, position, dialog.sub, language);
            }
        }

        private void DrawDialogLine(CustomDrawContext drawContext, Camera camera, DialogueLine line, Position position, Dialogue dialogue, Language language)
        {
            var drawShift = Point.Zero;
            if (dialogue.centred)
            {
                int nameWidth = 0;
                if (!string.IsNullOrWhiteSpace(dialogue.name))
                {
                    nameWidth = (int)drawContext.defaultFont.MeasureString(dialogue.name).X;
                }
                int suffixWidth = 0;
                if (!string.IsNullOrWhiteSpace(dialogue.suffix))
                {
                    suffixWidth = (int)drawContext.defaultFont.MeasureString(dialogue.suffix).X;
                }

                int lineWidth = (int)drawContext.defaultFont.MeasureString(dialogue.line).X;
                drawShift = new Point(camera.DisplayBounds.Width / 2 - lineWidth / 2 - (nameWidth + suffixWidth) / 2, 0);
            }
            else
            {
                drawShift.X = 5;
            }

            position.X += drawShift.X;
            position.Y += drawShift.Y;

            Vector2 displayPosition = position.ToDisplay;

            int wrapWidth = camera.BottomBarDisplayBounds.Width - 20;
            int targetLength = 0;
            // When typing is finished, the whole buffer is shown only while ticks is above −1.
            // Otherwise targetLength stays 0 and nothing is drawn.
            if (finishedTyping)
            {
                if (ticks > -1)
                {
                    targetLength = line.sourceBuffer.Length;
                }
            }
            else
            {
                targetLength = index >= line.sourceBuffer.Length ? line.sourceBuffer.Length : line.targetLength;
            }
            if (targetLength > 0)
            {
                var source = line.sourceBuffer.ToString();
                // The full buffer is wrapped first so line breaks do not move as characters
                // appear. The typed count is then mapped onto the wrapped text while skipping
                // inserted whitespace, and the output is cut there.
                LineWrapping.Wrap(source, drawContext.output, wrapWidth, drawContext.defaultFont, drawContext.working, false);
                targetLength = LineWrapping.GetMatchingStringIndexIgnoreWhitespace(line.sourceBuffer, drawContext.output, targetLength);
                drawContext.output.Length = targetLength;

                int newLines = 0;
                for (int i = 0; i < drawContext.output.Length; i++)
                {
                    if (drawContext.output[i] == '\n')
                        newLines++;
                }

                // Text with more than one newline moves up by (newLines − 1) line spacings so it
                // grows upward. Three newlines move it up two lines.
                if (newLines > 1)
                    displayPosition.Y -= drawContext.defaultFont.LineSpacing * (newLines - 1);

                drawContext.DrawString(drawContext.defaultFont,
                                       language,
                                       drawContext.output, displayPosition, Color.White);
            }
        }

        private static void Tap(IAudioPlayer audioPlayer, DialogueLine line, int length, bool audible)
        {
            // No blip when the length has not changed since the last one, or when the buffer is
            // empty.
            if (length == line.lastTappedLength || line.sourceBuffer.Length == 0)
            {
                return;
            }

            var muted = false;
            if (!muted)
            {
                if (audible)
                {
                    audioPlayer.PlayCueGlobal(CueName.TextBlipSound);
                }
            }

            line.lastTappedLength = length;
        }

        public void Clear()
        {
            ClearLine(primary);
            ClearLine(secondary);
            // ClearLine already resets currentDialog; setting it again here makes sure Clear ends
            // with Dialogue.None.
            currentDialog = Dialogue.None;
        }

        private void ClearLine(DialogueLine line)
        {
            currentDialog = Dialogue.None;
            line.sourceBuffer.Length = 0;
            line.targetLength = 0;
        }
    }
}
