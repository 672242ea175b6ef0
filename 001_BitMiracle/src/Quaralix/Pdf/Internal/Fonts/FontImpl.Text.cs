using System;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
    internal abstract partial class FontImpl
    {
        /// <summary>
        /// The font dictionary to put under /Font in the resources of a page or form that
        /// shows text in this font.
        /// </summary>
        internal virtual PdfObjectImpl GetResourceObject()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Encodes the text as the bytes of a content-stream string shown in this font, and
        /// notes the glyphs used.
        /// </summary>
        internal virtual byte[] EncodeText(string text)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The width of the text in this font, in thousandths of the font size.
        /// </summary>
        internal virtual double GetTextWidth(string text)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// True when the font has a glyph for the code point.
        /// </summary>
        internal virtual bool HasGlyph(int codePoint)
        {
            throw new NotSupportedException();
        }
    }
}
