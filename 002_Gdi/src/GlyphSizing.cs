/*
 * Lazily yields one measured CharSizeRun for each character code of a text, placing each one along
 * a pen that adds up kerning and per-character advances. Enumeration begins with GetEnumerator,
 * which copies the stored argument fields into a fresh or reused instance. MoveNext sets up the
 * font on its first call and handles one character on each later call. The state field drives
 * this: 0 is not started, 1 is after a run was yielded, -1 is running or finished, and -2 is the
 * value GetEnumerator checks before reusing this instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using BitMiracle.Quaralix.Pdf;

internal static partial class GlyphSizing
{
    private sealed partial class CharSizeIterator : IEnumerable<CharSizeRun>,
        IEnumerable, IEnumerator<CharSizeRun>, IDisposable, IEnumerator
    {
        [DebuggerHidden]
        public CharSizeIterator(int initialState)
        {
            state = initialState;
            // The creating thread is recorded so that only that thread can take this instance
            // itself as its enumerator.
            initialThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        [DebuggerHidden]
        void IDisposable.Dispose()
        {
        }

        bool IEnumerator.MoveNext()
        {
            // State becomes -1 before any work, so a call after an exception or after the end
            // falls to the default branch and returns false.
            switch (state)
            {
                case 0:
                    state = -1;
                    font = text.Font;
                    if ((font.Flags & 1) != 0)
                    {
                        // The char size is set only when the font's lowest flag bit is set, and a
                        // nonzero result stops enumeration with a PdfException.
                        int charSize = FontUnits.ToFixedPoint(fontSize);
                        int errorCode = NativeFontSizer.SetCharSize(font, 0, charSize, horizontalResolution, verticalResolution);
                        if (errorCode != 0)
                        {
                            throw new PdfException(string.Format(
                                "Unable to set char size {0} for font {1} (error code = {2}).", charSize,
                                font.Name, errorCode));
                        }
                    }

                    glyphStyle = GlyphSizing
                        .CreateStyle(styleSource, font.Face.Metrics.XScale,
                            font.Face.Metrics.YScale);
                    penX = 0;
                    penY = 0;
                    index = 0;
                    break;
                case 1:
                    state = -1;
                    index++;
                    break;
                default:
                    return false;
            }

            // Empty text yields nothing, because with a Count of 0 the first call returns false.
            if (index >= text.Count)
            {
                return false;
            }

            int code = text.GetCode(index);
            // Kerning moves the pen before this character is placed, so it also shifts every later
            // character.
            if (index > 0 && font.HasKerning())
            {
                GlyphOffset kerning = GlyphSizing.GetKerning(font, text.GetCode(index - 1), code);
                penX += kerning.X;
                penY += kerning.Y;
            }

            CharSizeRun run = GlyphSizing.MeasureChar(font, code);
            GlyphOffset offset = new GlyphOffset();
            // Only the axis of the writing direction is used, so horizontal text with penX 12 and
            // penY 3 gives an offset of (12, 0).
            if (horizontal)
            {
                offset.X = penX;
            }
            else
            {
                offset.Y = penY;
            }

            // The position offset is applied first with a default style, and then the glyph style
            // with a zero offset.
            CharSizeRun.Apply(run, default(TextStyle), offset);
            CharSizeRun.Apply(run, glyphStyle, default(GlyphOffset));
            penX += text.GetAdvanceX(index);
            penY += text.GetAdvanceY(index);
            current = run;
            state = 1;
            return true;
        }

        CharSizeRun IEnumerator<CharSizeRun>.Current
        {
            [DebuggerHidden]
            get { return current; }
        }

        [DebuggerHidden]
        void IEnumerator.Reset()
        {
            // Reset always throws, so a new pass needs a new GetEnumerator call.
            throw new NotSupportedException();
        }

        object IEnumerator.Current
        {
            [DebuggerHidden]
            get { return current; }
        }

        [DebuggerHidden]
        IEnumerator<CharSizeRun> IEnumerable<CharSizeRun>.GetEnumerator()
        {
            CharSizeIterator iterator;
            // Any other caller gets a new instance, so separate enumerations never share a pen or
            // an index.
            if (state == -2 && initialThreadId == Thread.CurrentThread.ManagedThreadId)
            {
                state = 0;
                iterator = this;
            }
            else
            {
                iterator = new CharSizeIterator(0);
            }

            iterator.text = textArg;

            iterator.fontSize = fontSizeArg;

            iterator.horizontalResolution = horizontalResolutionArg;

            iterator.verticalResolution = verticalResolutionArg;

            iterator.styleSource = styleSourceArg;

            iterator.horizontal = horizontalArg;

            return iterator;
        }

        [DebuggerHidden]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<CharSizeRun>)this).GetEnumerator();
        }
    }
}
