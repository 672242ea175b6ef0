/*
 * Base for PDF fonts whose strings use one byte per character code, where each code maps to a
 * glyph, a width and Unicode text. Widths are keyed by code and built on first use from the
 * /Widths array for the range FirstChar to LastChar. Zero or absent widths are filled by measuring
 * the glyph in a FreeType face that is loaded once from the font descriptor. A new font instead
 * starts with an empty width map, which setWidth fills and addWidths writes out as /Widths.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using BitMiracle.FreeType.Classic;
using BitMiracle.Quaralix.Pdf.Internal.Core;
using BitMiracle.Quaralix.Pdf.Internal.Encodings;
using BitMiracle.Quaralix.Pdf.Internal.Fonts.Simple;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Pdf.Internal.Text;

namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
    internal abstract class SimpleFontDictionary : FontDictionary
    {
        #region Internal members

        internal abstract ICharacterEncoding Encoding
        {
            get;
        }

        internal abstract Glyph GetGlyph(byte code);

        #endregion

        protected SimpleFontDictionary(ICore provider, ParsedFont owner, PdfDictionaryImpl fontDictionary)
            : base(provider, owner, fontDictionary)
        {
        }

        /// <summary>
        /// The width map is cloned so that later edits to the copy leave the original alone. An
        /// unparsed (null) map stays null and is parsed later from the copy's own dictionary.
        /// </summary>
        protected SimpleFontDictionary(ICore provider, FontImpl owner, SimpleFontDictionary originalFont, CopiedIndirectObjects copiedObjects)
            : base(provider, owner, originalFont, copiedObjects)
        {
            if (originalFont.m_widths != null)
                m_widths = new Dictionary<char, int>(originalFont.m_widths);
        }

        /// <summary>
        /// Both bounds go through the setters, so they are also written into the dictionary. The
        /// map starts empty rather than null, so Widths never tries to parse a /Widths entry that
        /// does not exist yet.
        /// </summary>
        protected SimpleFontDictionary(ICore provider, FontImpl owner, string subtype, byte firstChar, byte lastChar)
            : base(provider, owner, subtype)
        {
            if (firstChar > lastChar)
                throw new ArgumentException("firstChar should be less or equal to lastChar", "firstChar");

            FirstChar = firstChar;
            LastChar = lastChar;

            m_widths = new Dictionary<char, int>();
        }

        #region SimpleFont Members

        public override FT_Face Face
        {
            get
            {
                // The face is created on the first access and cached, using the descriptor's font
                // bytes together with its serif, bold, italic and bounding-box width values.
                if (m_face == null)
                {
                    m_face = loadFace(FontDescriptor.AvailableFontBytes, 
                        FontDescriptor.Serif, FontDescriptor.Bold, FontDescriptor.Italic, FontDescriptor.BBox.Width);
                }

                return m_face;
            }
        }

        protected byte FirstChar
        {
            get
            {
                // A missing /FirstChar defaults to 0 and a missing /LastChar to 255, so the whole
                // byte range is assumed. The value is cached after the first read.
                if (m_firstChar == null)
                    m_firstChar = (byte)Dictionary.GetOptionalInteger("FirstChar", 0, m_provider);

                return m_firstChar.Value;
            }

            private set
            {
                // The cached value and the dictionary entry are updated together so they cannot
                // disagree.
                m_firstChar = value;
                Dictionary.AddNumber("FirstChar", value);
            }
        }

        protected byte LastChar
        {
            get
            {
                if (m_lastChar == null)
                    m_lastChar = (byte)Dictionary.GetOptionalInteger("LastChar", 255, m_provider);

                return m_lastChar.Value;
            }

            private set
            {
                m_lastChar = value;
                Dictionary.AddNumber("LastChar", value);
            }
        }

        protected Dictionary<char, int> Widths
        {
            get
            {
                // Null means not parsed yet. The map is assigned before parseWidths because that
                // method writes into m_widths directly.
                if (m_widths == null)
                {
                    m_widths = new Dictionary<char, int>();
                    parseWidths();
                }

                return m_widths;
            }
        }

        public override int GetCharWidth(char ch)
        {
            // Looks up the width by code, passing the range, the parsed map and the descriptor's
            // MissingWidth to the shared helper.
            return ParserUtils.GetCharWidth(ch,
                (char)FirstChar,
                (char)LastChar,
                Widths,
                FontDescriptor.MissingWidth);
        }

        public override TextChunk PdfStringToText(PdfStringImpl pdftext)
        {
            // The content should be initially decrypted
            byte[] bytes = pdftext.UnescapedBytes;
            // Simple fonts map every byte to exactly one glyph, so the result has as many glyphs
            // as the string has bytes.
            ExtendedGlyph[] glyphs = new ExtendedGlyph[bytes.Length];

            for (int i = 0; i < bytes.Length; i++)
            {
                byte code = bytes[i];
                Glyph glyph = GetGlyph(code);
                // Each glyph keeps a one-byte slice over the same array, holding its original
                // code.
                ArraySegment<byte> raw = new ArraySegment<byte>(bytes, i, 1);
                string text = ParserUtils.ToUnicode(code, ToUnicode, Encoding);
                // The byte code, not the Unicode text, is the key for widths.
                double width = GetCharWidth((char)code);
                bool space = StringUtils.IsSpace(bytes[i]);
                glyphs[i] = new ExtendedGlyph(glyph, width, 0, 0, raw, text, space, m_owner);
            }

            return new TextChunk(glyphs);
        }

        public override PdfStringImpl TextToPdfString(string text)
        {
            // Only ANSI text is accepted. Anything else raises an exception that names the font
            // format and base font.
            if (!StringUtils.IsANSI(text))
            {
                throw new CannotShowTextException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "Can not show text '{0}' using current {1} font '{2}'. You need to use font containing all glyphs from the given text.",
                        text,
                        Format,
                        BaseFont));
            }

            return new PdfStringImpl(text);
        }

        protected void parseWidths()
        {
            PdfObjectImpl widths = Dictionary["Widths"];
            if (widths != null)
            {
                // A /Widths value that does not resolve to an array is logged and treated as a
                // structural error.
                PdfArrayImpl array = m_provider.GetArray(widths);
                if (array == null)
                {
                    Log.Warn("Value for {0} key must be an array object", "Widths");
                    throw new UnexpectedStructureException("Unexpected PDF structure. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us a file for review.");
                }

                ParserUtils.ParseWidths(m_provider,
                    array,
                    (char)FirstChar,
                    (char)LastChar,
                    FontDescriptor.MissingWidth,
                    m_widths);

                // there are characters whose glyph widths are 0 - those glyphs actually exist in the font
                // but they are not specified in /Widths array. So, we should calculate glyph width for those
                // characters using the font information
                List<char> missedWidths = new List<char>();
                // Zero-width codes are collected first and updated in a second loop, because
                // changing a Dictionary while enumerating it throws InvalidOperationException.
                foreach (KeyValuePair<char, int> w in m_widths)
                {
                    if (w.Value == 0)
                        missedWidths.Add(w.Key);
                }

                foreach (char ch in missedWidths)
                    m_widths[ch] = calculateGlyphWidth(ch);
            }
            else
            {
                // this is a rare case of missed Widths array
                // we can calculate ourselves to make at least some content extraction work
                Log.Warn(@"/Widths array is missed in font dictionary", Dictionary);

                // Both bounds being 0 would cover only code 0. This case is treated as invalid and
                // widened to 255, and the setter also writes the new value back into the
                // dictionary.
                if (FirstChar == 0 && LastChar == 0)
                {
                    Log.Warn("Invalid font object - both /FirstChar and /LastChar properties equal to 0", Dictionary);
                    LastChar = 255;
                }

                // The counter is an int rather than a byte, because a byte counter with LastChar
                // 255 would wrap after 255 and never end the loop.
                for (int i = FirstChar; i <= LastChar; i++)
                {
                    char ch = (char)i;
                    m_widths[ch] = calculateGlyphWidth(ch);
                }
            }
        }

        protected void setWidth(char ch, int width)
        {
            // Codes outside FirstChar to LastChar are ignored, so the map stays within the range
            // that addWidths writes.
            if (ch < FirstChar || ch > LastChar)
                return;

            Widths[ch] = width;
        }

        protected void addWidths()
        {
            // An existing /Widths entry is left untouched. Otherwise one number is added per code,
            // so a range of 32 to 126 gives 95 entries, each taken from GetCharWidth.
            if (Dictionary["Widths"] == null)
            {
                PdfArrayImpl widths = new PdfArrayImpl(16);
                Dictionary.Add("Widths", widths);
                for (int i = FirstChar; i <= LastChar; i++)
                    widths.AddNumber(GetCharWidth((char)i));
            }
        }
        #endregion

        private static readonly LogWrapper Log = new LogWrapper("SimpleFontDictionary");
        private Dictionary<char, int> m_widths;
        private FT_Face m_face;
        private byte? m_firstChar;
        private byte? m_lastChar;

        // Calculate glyph width in 1/1000 ths of a unit of text space.
        private int calculateGlyphWidth(char ch)
        {
            Glyph glyph = GetGlyph((byte)ch);

            long glyphIndex = glyph.Index;
            // A named glyph with index 0 is looked up by its name in the face.
            if (glyph.Named && glyphIndex == 0)
                glyphIndex = FT_Face.FT_Get_Name_Index(Face, glyph.Name);

            // If the glyph index is invalid width is set as zero (missing.notdef in PDF reference, Type 1 Font)
            if (glyphIndex >= Face.GlyphCount)
                return 0;

            // FT_LOAD_NO_SCALE keeps the metrics in font units, which the next line converts.
            int error = FT_Face.FT_Load_Glyph(Face, glyphIndex, (int)FT_Face.FT_LOAD_NO_SCALE);
            if (error != 0)
                throw new UnsupportedFontException("Unsupported or invalid font.");

            // The advance is scaled to 1/1000 of an em with integer division. For example, an
            // advance of 1229 with 2048 units per em gives 1229000 / 2048 = 600.
            return Face.Glyph.Metrics.HoriAdvance * 1000 / Face.Units_per_EM;
        }
    }
}
