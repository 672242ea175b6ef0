/*
 * Adds a TrueType or OpenType font program to a document and shows text in it by glyph id.
 * EncodeText turns each code point into a two-byte big-endian glyph id and records the glyph, with
 * its first text, in m_usedGlyphs. writeObjects later reads that record to build the /W widths,
 * the ToUnicode CMap, the subset tag and the subset program, so text encoded after a write is
 * covered only by the next write. Metrics in font units are scaled to thousandths of the font size
 * by m_scale. The descendant font and descriptor dictionaries are registered on the first write
 * and refilled on later ones.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
    /// <summary>
    /// A TrueType or OpenType font added to the document. Text is shown with Identity-H (two-byte
    /// glyph ids); the font is written as a Type0 font with a CIDFontType2 descendant (CIDFontType0
    /// for PostScript outlines), the widths of the used glyphs, a font descriptor with the whole or
    /// subset font program, and a ToUnicode CMap.
    /// </summary>
    internal sealed partial class TrueTypeCreatedFont : CreatedFont
    {
        /// <summary>
        /// Largest number of entries in one beginbfchar block of the ToUnicode CMap; for example,
        /// 250 mapped glyphs give blocks of 100, 100 and 50.
        /// </summary>
        private const int BfCharsPerBlock = 100;

        private readonly TrueTypeFont m_font;
        /// <summary>
        /// Factor from font units to thousandths of the font size, 1000 / UnitsPerEm: for a
        /// 2048-unit em it is about 0.488, so an advance of 1229 units becomes about 600.
        /// </summary>
        private readonly double m_scale;

        // The glyphs shown so far with the text each stands for (the first text met).
        private readonly SortedDictionary<int, string> m_usedGlyphs = new SortedDictionary<int, string>();

        /// <summary>
        /// Created and registered together on the first writeObjects, then filled again on each
        /// later call, so references to them stay the same across writes.
        /// </summary>
        private PdfDictionaryImpl m_cidFont;
        private PdfDictionaryImpl m_descriptor;
        /// <summary>
        /// Each stream is passed back to setStreamData on the next write; m_fontFile is set to null
        /// when the font is not embedded.
        /// </summary>
        private PdfStreamImpl m_fontFile;
        private PdfStreamImpl m_toUnicode;

        public TrueTypeCreatedFont(IDocument document, TrueTypeFont font)
            : base(document)
        {
            if (font == null)
                throw new ArgumentNullException("font");

            m_font = font;
            m_scale = 1000.0 / font.UnitsPerEm;
        }

        public override bool BuiltIn
        {
            get { return false; }
        }

        public override string Name
        {
            get { return m_font.PostScriptName; }
        }

        public override bool IsEmbeddable()
        {
            return true;
        }

        public override double Ascent
        {
            get { return m_font.Ascender * m_scale; }
        }

        public override double Descent
        {
            get { return m_font.Descender * m_scale; }
        }

        public override PdfBox BBox
        {
            // PdfBox takes left, top, right and bottom, so YMax goes second as the top and YMin
            // goes last as the bottom.
            get { return new PdfBox(m_font.XMin * m_scale, m_font.YMax * m_scale, m_font.XMax * m_scale, m_font.YMin * m_scale); }
        }

        public override bool GetUnderlineMetrics(out double position, out double thickness)
        {
            position = m_font.UnderlinePosition * m_scale;
            thickness = m_font.UnderlineThickness * m_scale;
            // Both values are returned scaled, but they are reported as present only when at least
            // one of them is nonzero; when both are zero, FontLineMetrics gives nulls.
            return m_font.UnderlineThickness != 0 || m_font.UnderlinePosition != 0;
        }

        public override bool GetStrikeoutMetrics(out double position, out double thickness)
        {
            position = m_font.StrikeoutPosition * m_scale;
            thickness = m_font.StrikeoutSize * m_scale;
            return m_font.HasStrikeout;
        }

        internal override bool HasGlyph(int codePoint)
        {
            // Glyph id 0 is .notdef, so a code point that maps to 0 counts as having no glyph.
            return m_font.GetGlyphId(codePoint) != 0;
        }

        internal override double GetCharWidth(int codePoint)
        {
            // A code point without a glyph gets the advance of glyph 0.
            return m_font.GetAdvanceWidth(m_font.GetGlyphId(codePoint)) * m_scale;
        }

        /// <summary>
        /// The glyph ids of the text as two-byte big-endian codes (Identity-H); a character
        /// without a glyph gives glyph 0.
        /// </summary>
        internal override byte[] EncodeText(string text)
        {
            List<byte> bytes = new List<byte>();
            foreach (int codePoint in GetCodePoints(text))
            {
                int gid = m_font.GetGlyphId(codePoint);
                // Glyph 0 is recorded as well, so .notdef gets a /W width and stays in a subset,
                // but buildToUnicode leaves it out of the CMap.
                if (!m_usedGlyphs.ContainsKey(gid))
                    m_usedGlyphs.Add(gid, char.ConvertFromUtf32(codePoint));

                // High byte first, as Identity-H codes are read: glyph 300 (0x012C) is written as
                // 0x01 and then 0x2C.
                bytes.Add((byte)(gid >> 8));
                bytes.Add((byte)gid);
            }

            return bytes.ToArray();
        }

        protected override void writeObjects(PdfDictionaryImpl fontDictionary)
        {
            bool embed = EmbedStyle != PdfFontEmbedStyle.DoNotEmbed;
            // Subsetting applies only to UsedGlyphsOnly with TrueType outlines; a font with CFF
            // outlines that is embedded at all is embedded whole.
            bool subset = embed && EmbedStyle == PdfFontEmbedStyle.UsedGlyphsOnly && !m_font.IsCff;

            string baseFont = m_font.PostScriptName;
            // The tag is computed from the glyphs used so far, so a later write after more text
            // can give a different BaseFont.
            if (subset)
                baseFont = getSubsetTag() + "+" + baseFont;

            if (m_cidFont == null)
            {
                m_cidFont = new PdfDictionaryImpl();
                m_document.Register(m_cidFont);
                m_descriptor = new PdfDictionaryImpl();
                m_document.Register(m_descriptor);
            }

            fontDictionary.AddName(KnownNames.Type, "Font");
            fontDictionary.AddName(KnownNames.Subtype, "Type0");
            fontDictionary.AddName(KnownNames.BaseFont, baseFont);
            fontDictionary.AddName(KnownNames.Encoding, "Identity-H");
            PdfArrayImpl descendants = new PdfArrayImpl();
            descendants.Add(m_cidFont);
            fontDictionary.Add(KnownNames.DescendantFonts, descendants);
            // The ToUnicode data is rebuilt on every write from m_usedGlyphs, so it covers exactly
            // the glyphs encoded up to this write.
            m_toUnicode = setStreamData(m_toUnicode, Encoding.ASCII.GetBytes(buildToUnicode()));
            fontDictionary.Add(KnownNames.ToUnicode, m_toUnicode);

            m_cidFont.AddName(KnownNames.Type, "Font");
            m_cidFont.AddName(KnownNames.Subtype, m_font.IsCff ? "CIDFontType0" : "CIDFontType2");
            m_cidFont.AddName(KnownNames.BaseFont, baseFont);
            PdfDictionaryImpl systemInfo = new PdfDictionaryImpl();
            systemInfo.AddString("Registry", "Adobe");
            systemInfo.AddString("Ordering", "Identity");
            systemInfo.AddNumber("Supplement", 0);
            m_cidFont.Add(KnownNames.CIDSystemInfo, systemInfo);
            m_cidFont.Add(KnownNames.FontDescriptor, m_descriptor);
            // DW is the width used for glyphs not listed in /W, taken from the rounded advance of
            // glyph 0; for example, 500 units at scale 0.5 gives 250.
            m_cidFont.AddNumber(KnownNames.DW, (long)Math.Round(m_font.GetAdvanceWidth(0) * m_scale));
            m_cidFont.Add(KnownNames.W, buildWidths());
            // CIDToGIDMap Identity makes each CID the same as the glyph id for TrueType outlines;
            // it is not written for CFF outlines (CIDFontType0).
            if (!m_font.IsCff)
                m_cidFont.AddName("CIDToGIDMap", "Identity");

            // The descriptor gets the same baseFont, so that FontName matches BaseFont, subset tag
            // included.
            writeDescriptor(baseFont, embed, subset);
        }

        private void writeDescriptor(string baseFont, bool embed, bool subset)
        {
            // The symbolic flag is set for every font written here; the other flags follow the
            // font's own properties.
            int flags = FontDescriptor.SymbolicFlag;
            if (m_font.FixedPitch)
                flags |= FontDescriptor.FixedPitchFlag;

            if (m_font.Serif)
                flags |= FontDescriptor.SerifFlag;

            if (m_font.Italic)
                flags |= FontDescriptor.ItalicFlag;

            m_descriptor.AddName(KnownNames.Type, "FontDescriptor");
            m_descriptor.AddName(KnownNames.FontName, baseFont);
            m_descriptor.AddNumber(KnownNames.Flags, flags);
            m_descriptor.AddRectangle(KnownNames.FontBBox, roundBox(BBox));
            m_descriptor.AddReal("ItalicAngle", m_font.ItalicAngle);
            m_descriptor.AddNumber(KnownNames.Ascent, (long)Math.Round(Ascent));
            m_descriptor.AddNumber("Descent", (long)Math.Round(Descent));
            m_descriptor.AddNumber("CapHeight", (long)Math.Round(m_font.CapHeight * m_scale));
            int weight = m_font.WeightClass;
            // StemV is estimated from the weight class as 50 + (weight / 65)², truncated by the
            // cast: weight 400 gives 50 + 37.87, stored as 87, and weight 700 gives 165.
            m_descriptor.AddNumber("StemV", (long)(50 + Math.Pow(weight / 65.0, 2)));

            // Both font-file entries are removed first, so a write that turns embedding off, or
            // uses the other outline kind, leaves no reference to an earlier program.
            m_descriptor.RemoveItem(KnownNames.FontFile2);
            m_descriptor.RemoveItem("FontFile3");
            if (!embed)
            {
                m_fontFile = null;
                return;
            }

            // m_usedGlyphs is a SortedDictionary, so Subset receives the glyph ids in ascending
            // order.
            byte[] program = subset
                ? TrueTypeSubsetter.Subset(m_font, m_usedGlyphs.Keys)
                : TrueTypeSubsetter.GetWholeFont(m_font);

            m_fontFile = setStreamData(m_fontFile, program);
            if (m_font.IsCff)
            {
                // A program with CFF outlines goes under FontFile3 with Subtype OpenType, and the
                // document version is raised to PDF 1.6 for it.
                m_fontFile.AddName(KnownNames.Subtype, "OpenType");
                m_descriptor.Add("FontFile3", m_fontFile);
                m_document.EnsureVersionIs(PdfVersion.Pdf16);
            }
            else
            {
                // Length1 is set to the byte count of the program passed to the stream.
                m_fontFile.AddNumber("Length1", program.Length);
                m_descriptor.Add(KnownNames.FontFile2, m_fontFile);
            }
        }

        private static PdfBox roundBox(PdfBox box)
        {
            // Each edge is rounded with Math.Round's default midpoint rule, to even, so 2.5
            // becomes 2 and 3.5 becomes 4.
            return new PdfBox(Math.Round(box.Left), Math.Round(box.Top), Math.Round(box.Right), Math.Round(box.Bottom));
        }

        /// <summary>
        /// The /W array of the used glyphs: runs of consecutive glyph ids with their widths.
        /// </summary>
        private PdfArrayImpl buildWidths()
        {
            PdfArrayImpl widths = new PdfArrayImpl();
            PdfArrayImpl run = null;
            // Starting at -2 means previous + 1 is -1, which matches no glyph id, so the first id
            // always opens a run.
            int previous = -2;
            foreach (int gid in m_usedGlyphs.Keys)
            {
                // A gap in the ids starts a new run: ids 3, 4, 5 and 9 give [3 [w3 w4 w5] 9 [w9]].
                if (gid != previous + 1 || run == null)
                {
                    widths.AddNumber(gid);
                    run = new PdfArrayImpl();
                    widths.Add(run);
                }

                // Each width is rounded to a whole number of thousandths.
                run.AddNumber((int)Math.Round(m_font.GetAdvanceWidth(gid) * m_scale));
                previous = gid;
            }

            return widths;
        }

        private string buildToUnicode()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("/CIDInit /ProcSet findresource begin\n");
            sb.Append("12 dict begin\n");
            sb.Append("begincmap\n");
            sb.Append("/CIDSystemInfo << /Registry (Adobe) /Ordering (UCS) /Supplement 0 >> def\n");
            sb.Append("/CMapName /Adobe-Identity-UCS def\n");
            sb.Append("/CMapType 2 def\n");
            sb.Append("1 begincodespacerange\n<0000> <FFFF>\nendcodespacerange\n");

            List<KeyValuePair<int, string>> entries = new List<KeyValuePair<int, string>>();
            foreach (KeyValuePair<int, string> pair in m_usedGlyphs)
            {
                // Glyph 0 (.notdef) gets no Unicode mapping, so a block's count covers only real
                // glyphs.
                if (pair.Key != 0)
                    entries.Add(pair);
            }

            // Entries come out in ascending glyph id because m_usedGlyphs is sorted.
            for (int start = 0; start < entries.Count; start += BfCharsPerBlock)
            {
                int count = Math.Min(BfCharsPerBlock, entries.Count - start);
                sb.Append(count.ToString(CultureInfo.InvariantCulture)).Append(" beginbfchar\n");
                for (int i = start; i < start + count; i++)
                {
                    // The code is written as four hex digits (glyph 300 gives <012C>). The text is
                    // written as UTF-16 code units, so a code point above U+FFFF is written as its
                    // surrogate pair, e.g. U+1F600 gives <D83DDE00>.
                    sb.Append('<').Append(entries[i].Key.ToString("X4", CultureInfo.InvariantCulture)).Append("> <");
                    foreach (char c in entries[i].Value)
                        sb.Append(((int)c).ToString("X4", CultureInfo.InvariantCulture));

                    sb.Append(">\n");
                }

                sb.Append("endbfchar\n");
            }

            sb.Append("endcmap\n");
            sb.Append("CMapName currentdict /CMap defineresource pop\n");
            sb.Append("end\nend\n");
            return sb.ToString();
        }

        /// <summary>
        /// Six capital letters made from the used glyphs, so that different subsets of a font get
        /// different names.
        /// </summary>
        private string getSubsetTag()
        {
            // FNV-1a style hash, first over the used glyph ids and then over the PostScript name's
            // characters; unchecked lets each multiplication wrap modulo 2^32.
            uint hash = 2166136261;
            foreach (int gid in m_usedGlyphs.Keys)
                hash = unchecked((hash ^ (uint)gid) * 16777619);

            foreach (char c in m_font.PostScriptName)
                hash = unchecked((hash ^ c) * 16777619);

            char[] tag = new char[6];
            for (int i = 0; i < tag.Length; i++)
            {
                // Takes base-26 digits of the hash, least significant first, each picking a letter
                // from A to Z: a hash of 27 gives B, B, A, A, A, A.
                tag[i] = (char)('A' + hash % 26);
                hash /= 26;
            }

            return new string(tag);
        }
    }
}
