using System;
using System.Text;

using BitMiracle.Quaralix.Pdf.Internal.Encodings;
using BitMiracle.Quaralix.Pdf.Internal.Fonts;
using BitMiracle.Quaralix.Pdf.Internal.Fonts.Simple;

namespace BitMiracle.Quaralix.Pdf.Internal.Text
{
    /// <summary>
    /// One character code of a shown string: its bytes, glyph, width and Unicode text.
    /// </summary>
    internal sealed partial class ExtendedGlyph
    {
        private readonly Glyph m_glyph;
        private readonly double m_width;
        private readonly double m_offsetX;
        private readonly double m_offsetY;
        private readonly ArraySegment<byte> m_code;
        private readonly string m_text;
        private readonly bool m_isSpace;
        private readonly FontImpl m_font;

        /// <param name="glyph">The glyph to draw.</param>
        /// <param name="width">The advance, in thousandths of the font size.</param>
        /// <param name="offsetX">The horizontal offset of the glyph origin, in thousandths of the
        /// font size.</param>
        /// <param name="offsetY">The vertical offset of the glyph origin, in thousandths of the
        /// font size.</param>
        /// <param name="code">The bytes of the character code in the shown string.</param>
        /// <param name="text">The Unicode text of the code.</param>
        /// <param name="isSpace">True for the single-byte code 32, to which word spacing
        /// applies.</param>
        /// <param name="font">The font the string is shown in.</param>
        public ExtendedGlyph(Glyph glyph, double width, double offsetX, double offsetY,
            ArraySegment<byte> code, string text, bool isSpace, FontImpl font)
        {
            m_glyph = glyph;
            m_width = width;
            m_offsetX = offsetX;
            m_offsetY = offsetY;
            m_code = code;
            m_text = text;
            m_isSpace = isSpace;
            m_font = font;
        }

        public Glyph Glyph
        {
            get { return m_glyph; }
        }

        public double Width
        {
            get { return m_width; }
        }

        public double OffsetX
        {
            get { return m_offsetX; }
        }

        public double OffsetY
        {
            get { return m_offsetY; }
        }

        /// <summary>
        /// The character code as a number (big-endian for codes of more than one byte).
        /// </summary>
        public int Code
        {
            get { return CMap.ToCode(m_code.Array, m_code.Offset, m_code.Count); }
        }

        public string Text
        {
            get { return m_text; }
        }

        public bool IsSpace
        {
            get { return m_isSpace; }
        }

        public FontImpl Font
        {
            get { return m_font; }
        }
    }

    /// <summary>
    /// The glyphs of a string shown in one font.
    /// </summary>
    internal sealed partial class TextChunk
    {
        private readonly ExtendedGlyph[] m_glyphs;

        public TextChunk(ExtendedGlyph[] glyphs)
        {
            m_glyphs = glyphs ?? new ExtendedGlyph[0];
        }

        public int Length
        {
            get { return m_glyphs.Length; }
        }

        public ExtendedGlyph GetGlyph(int index)
        {
            return m_glyphs[index];
        }

        public string[] GetGlyphNames()
        {
            string[] names = new string[m_glyphs.Length];
            for (int i = 0; i < m_glyphs.Length; i++)
                names[i] = m_glyphs[i].Glyph != null ? m_glyphs[i].Glyph.Name : null;

            return names;
        }

        /// <summary>
        /// The Unicode text of all the glyphs.
        /// </summary>
        public string Text
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (ExtendedGlyph glyph in m_glyphs)
                    sb.Append(glyph.Text);

                return sb.ToString();
            }
        }

        /// <summary>
        /// The sum of the advances, in thousandths of the font size.
        /// </summary>
        public double Width
        {
            get
            {
                double width = 0;
                foreach (ExtendedGlyph glyph in m_glyphs)
                    width += glyph.Width;

                return width;
            }
        }
    }
}
