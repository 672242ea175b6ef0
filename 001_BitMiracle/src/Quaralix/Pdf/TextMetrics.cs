using System;

using BitMiracle.Quaralix.Pdf.Internal;
using BitMiracle.Quaralix.Pdf.Internal.Fonts;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// Measures text in the fonts of a document.
    /// </summary>
    internal static partial class TextMetrics
    {
        /// <summary>
        /// True unless the first character with a strong direction is written right to left
        /// (Hebrew, Arabic, Syriac, Thaana, N'Ko and the other right-to-left scripts). Text without
        /// such a character counts as left to right.
        /// </summary>
        public static bool IsLeftToRight(string text)
        {
            if (text == null)
                return true;

            foreach (int codePoint in CreatedFont.GetCodePoints(text))
            {
                if (isRightToLeft(codePoint))
                    return false;

                if (codePoint <= 0xFFFF && char.IsLetter((char)codePoint))
                    return true;
            }

            return true;
        }

        /// <summary>
        /// A function that gives the width of text in the font at the size, in user space units.
        /// A character the font has no glyph for is measured as the canvas draws it: as the
        /// mapper's replacement text, or not at all without one.
        /// </summary>
        public static Func<string, PdfMissingGlyphMapper, double> CreateWidthCalculator(PdfFont font, double fontSize)
        {
            if (font == null)
                throw new ArgumentNullException("font");

            FontImpl impl = font.Impl;
            return delegate(string text, PdfMissingGlyphMapper mapper)
            {
                return impl.GetTextWidth(CanvasImpl.MapMissingGlyphs(impl, text, mapper)) * fontSize / 1000;
            };
        }

        private static bool isRightToLeft(int codePoint)
        {
            return (codePoint >= 0x0590 && codePoint <= 0x08FF)
                || (codePoint >= 0xFB1D && codePoint <= 0xFDFF)
                || (codePoint >= 0xFE70 && codePoint <= 0xFEFF)
                || (codePoint >= 0x10800 && codePoint <= 0x10FFF)
                || (codePoint >= 0x1E800 && codePoint <= 0x1EFFF);
        }
    }
}
