/*
 * Parses a TrueType or OpenType font held in a byte array. The constructor finds the face (through
 * the collection header when the data starts with "ttcf") and indexes its table directory by tag.
 * Load then runs readTables, which checks that the required tables exist and fills the fields from
 * the head, maxp, hhea, hmtx, OS/2, post, name and cmap tables. The properties answer from those
 * fields, while GetTable and GetGlyphData copy raw bytes out of the shared data array at directory
 * offsets. ReadFaces builds a font per face but reads only head, OS/2 and name, so the other
 * fields of those instances keep their defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
    /// <summary>
    /// A TrueType or OpenType font program (the first face of a collection): the tables a PDF
    /// writer needs to measure text, describe the font and embed or subset its program.
    /// </summary>
    internal sealed partial class TrueTypeFont
    {
        /// <summary>
        /// Offset is counted from the start of the whole data array, not from the face, so it
        /// indexes m_data directly. Length is the length the directory declares.
        /// </summary>
        private struct TableEntry
        {
            public int Offset;
            public int Length;
        }

        private readonly byte[] m_data;
        /// <summary>
        /// Start of this face's offset table: 0 for a single font, or the offset taken from the
        /// collection header.
        /// </summary>
        private readonly int m_faceOffset;
        private readonly Dictionary<string, TableEntry> m_tables;
        /// <summary>
        /// Maps each code point to a glyph id, filled once by readCmap. Format 12 entries are
        /// stored without a range check, so GetGlyphId filters them against m_numGlyphs.
        /// </summary>
        private readonly Dictionary<int, int> m_cmap = new Dictionary<int, int>();

        private int m_unitsPerEm;
        private int m_numGlyphs;
        private int m_indexToLocFormat;
        private int m_xMin;
        private int m_yMin;
        private int m_xMax;
        private int m_yMax;
        private int m_macStyle;
        private int m_ascender;
        private int m_descender;
        /// <summary>
        /// One width per glyph after readTables, with glyphs past numberOfHMetrics repeating the
        /// last recorded width.
        /// </summary>
        private ushort[] m_advanceWidths;

        private int m_fsSelection;
        /// <summary>
        /// Stays 400 when the font has no OS/2 table of at least 68 bytes.
        /// </summary>
        private int m_weightClass = 400;
        private int m_familyClass;
        private int m_capHeight;
        private int m_strikeoutSize;
        private int m_strikeoutPosition;
        private bool m_hasOs2;

        private double m_italicAngle;
        private int m_underlinePosition;
        private int m_underlineThickness;
        private bool m_fixedPitch;

        private string m_familyName;
        private string m_subfamilyName;
        private string m_typographicFamilyName;
        private string m_postScriptName;

        private TrueTypeFont(byte[] data, int faceOffset)
        {
            m_data = data;
            m_faceOffset = faceOffset;
            // Reading the directory here makes construction throw UnsupportedFontException on an
            // unknown sfnt version before any table is touched.
            m_tables = readTableDirectory(data, faceOffset);
        }

        /// <summary>
        /// Reads the font program. A collection gives its first face.
        /// </summary>
        /// <exception cref="UnsupportedFontException">The data is not a TrueType or OpenType
        /// font.</exception>
        public static TrueTypeFont Load(byte[] data)
        {
            return Load(data, 0);
        }

        /// <summary>
        /// Reads the face with the index (0 for a font that is not a collection).
        /// </summary>
        public static TrueTypeFont Load(byte[] data, int faceIndex)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            // Any other failure while reading, such as an index past the end of truncated data or
            // a missing table key, is wrapped in UnsupportedFontException with the original
            // exception as the inner one.
            try
            {
                TrueTypeFont font = new TrueTypeFont(data, getFaceOffset(data, faceIndex));
                font.readTables();
                return font;
            }
            catch (UnsupportedFontException)
            {
                // Rethrown as is, so the code's own errors are not wrapped twice.
                throw;
            }
            catch (Exception e)
            {
                throw new UnsupportedFontException("Unsupported or invalid font.", e);
            }
        }

        /// <summary>
        /// The family name, style, and the bold and italic flags of each face of the font file,
        /// read from the name, head and OS/2 tables only.
        /// </summary>
        public static List<FontFaceInfo> ReadFaces(string fileName)
        {
            List<FontFaceInfo> faces = new List<FontFaceInfo>();
            byte[] data = File.ReadAllBytes(fileName);
            // A plain font counts as one face. For a collection, the face count is the 32-bit
            // value at byte 8 of the ttcf header.
            int count = 1;
            if (data.Length >= 12 && readTag(data, 0) == "ttcf")
                count = (int)readUInt32(data, 8);

            for (int i = 0; i < count; i++)
            {
                // The constructor validates each face's directory. ReadFaces has no try block, so
                // exceptions pass to the caller unchanged.
                TrueTypeFont font = new TrueTypeFont(data, getFaceOffset(data, i));
                // Only these three reads run: widths, cmap and post data stay unset for these
                // instances.
                font.readHead();
                font.readOs2();
                font.readNames();
                faces.Add(new FontFaceInfo(fileName, i, font.FamilyName, font.TypographicFamilyName,
                    font.Bold, font.Italic));
            }

            return faces;
        }

        /// <summary>
        /// The whole font file as it was given.
        /// </summary>
        public byte[] Data
        {
            get { return m_data; }
        }

        /// <summary>
        /// True when the data is a single font, not a collection.
        /// </summary>
        public bool IsSingleFont
        {
            // A collection face can never sit at offset 0, because the ttcf header occupies that
            // spot and would fail the version check.
            get { return m_faceOffset == 0; }
        }

        /// <summary>
        /// True for an OpenType font with PostScript (CFF) outlines instead of a glyf table.
        /// </summary>
        public bool IsCff
        {
            // A font that has both a CFF table and a glyf table counts as a glyf font.
            get { return m_tables.ContainsKey("CFF ") && !m_tables.ContainsKey("glyf"); }
        }

        public int UnitsPerEm
        {
            get { return m_unitsPerEm; }
        }

        public int NumGlyphs
        {
            get { return m_numGlyphs; }
        }

        public string FamilyName
        {
            get { return m_familyName; }
        }

        public string TypographicFamilyName
        {
            // Falls back to name id 1 when the font has no name id 16.
            get { return m_typographicFamilyName ?? m_familyName; }
        }

        /// <summary>
        /// The PostScript name, or the family and style names without spaces when the font has
        /// none.
        /// </summary>
        public string PostScriptName
        {
            get
            {
                // Name id 6 is used when present. Otherwise, for example, family "Example Serif"
                // with subfamily "Bold Italic" gives "Example Serif,Bold Italic", and the filter
                // below turns it into "ExampleSerif,BoldItalic".
                string name = m_postScriptName;
                if (string.IsNullOrEmpty(name))
                {
                    name = (m_familyName ?? "Font");
                    if (!string.IsNullOrEmpty(m_subfamilyName) && m_subfamilyName != "Regular")
                        name += "," + m_subfamilyName;
                }

                StringBuilder sb = new StringBuilder();
                foreach (char c in name)
                {
                    // Keeps only printable ASCII from 0x21 to 0x7E, minus the delimiter characters
                    // listed. The same filter applies to a name taken from the font.
                    if (c > ' ' && c < 127 && "()<>[]{}/%#".IndexOf(c) < 0)
                        sb.Append(c);
                }

                return sb.ToString();
            }
        }

        public bool Bold
        {
            // Either source is enough: bit 0 of the head macStyle, or bit 5 (0x20) of the OS/2
            // fsSelection.
            get { return (m_macStyle & 1) != 0 || (m_fsSelection & 0x20) != 0; }
        }

        public bool Italic
        {
            // Bit 1 of macStyle or bit 0 of fsSelection.
            get { return (m_macStyle & 2) != 0 || (m_fsSelection & 1) != 0; }
        }

        public bool FixedPitch
        {
            get { return m_fixedPitch; }
        }

        /// <summary>
        /// True when the OS/2 family class says the font has serifs (classes 1 to 7).
        /// </summary>
        public bool Serif
        {
            get
            {
                // The class is the high byte. For example, 0x0105 gives class 1, which is serif,
                // while 0x0805 gives 8, which is not.
                int cls = m_familyClass >> 8;
                return cls >= 1 && cls <= 7;
            }
        }

        public int WeightClass
        {
            get { return m_weightClass; }
        }

        public double ItalicAngle
        {
            get { return m_italicAngle; }
        }

        /// <summary>
        /// The typographic ascender (hhea) in font units.
        /// </summary>
        public int Ascender
        {
            get { return m_ascender; }
        }

        /// <summary>
        /// The typographic descender (hhea) in font units, negative below the baseline.
        /// </summary>
        public int Descender
        {
            get { return m_descender; }
        }

        /// <summary>
        /// The height of capital letters in font units (the ascender when the font does not say).
        /// </summary>
        public int CapHeight
        {
            // A zero value here means either an OS/2 table older than version 2 or shorter than 90
            // bytes, or a font that stores 0.
            get { return m_capHeight != 0 ? m_capHeight : m_ascender; }
        }

        public int XMin
        {
            get { return m_xMin; }
        }

        public int YMin
        {
            get { return m_yMin; }
        }

        public int XMax
        {
            get { return m_xMax; }
        }

        public int YMax
        {
            get { return m_yMax; }
        }

        public int UnderlinePosition
        {
            get { return m_underlinePosition; }
        }

        public int UnderlineThickness
        {
            get { return m_underlineThickness; }
        }

        /// <summary>
        /// True when the font gives a strikeout position and size (OS/2 table).
        /// </summary>
        public bool HasStrikeout
        {
            // Without an OS/2 table both strikeout fields stay 0.
            get { return m_hasOs2 && m_strikeoutSize != 0; }
        }

        public int StrikeoutPosition
        {
            get { return m_strikeoutPosition; }
        }

        public int StrikeoutSize
        {
            get { return m_strikeoutSize; }
        }

        /// <summary>
        /// The glyph for the Unicode code point; 0 (the missing glyph) when there is none.
        /// </summary>
        public int GetGlyphId(int codePoint)
        {
            int gid;
            // A cmap entry pointing at or past the glyph count is treated as unmapped, so callers
            // never get an id outside 0 to NumGlyphs - 1.
            if (m_cmap.TryGetValue(codePoint, out gid) && gid < m_numGlyphs)
                return gid;

            return 0;
        }

        /// <summary>
        /// The advance width of the glyph in font units.
        /// </summary>
        public int GetAdvanceWidth(int glyphId)
        {
            if (m_advanceWidths.Length == 0)
                return 0;

            // Out-of-range ids get the last width, the same rule hmtx uses for glyphs past its
            // long metrics.
            if (glyphId < 0 || glyphId >= m_advanceWidths.Length)
                return m_advanceWidths[m_advanceWidths.Length - 1];

            return m_advanceWidths[glyphId];
        }

        /// <summary>
        /// A copy of the table's bytes, or null when the font has no such table.
        /// </summary>
        public byte[] GetTable(string tag)
        {
            TableEntry entry;
            if (!m_tables.TryGetValue(tag, out entry))
                return null;

            // Clipped to the bytes remaining after the offset. A length that was negative after
            // the 32-bit cast ends up as an empty array through the Max below.
            int length = Math.Min(entry.Length, m_data.Length - entry.Offset);
            byte[] table = new byte[Math.Max(length, 0)];
            Buffer.BlockCopy(m_data, entry.Offset, table, 0, table.Length);
            return table;
        }

        /// <summary>
        /// The tags of the face's tables.
        /// </summary>
        public ICollection<string> TableTags
        {
            // The dictionary's live key view, which does not change because the directory is never
            // modified after construction.
            get { return m_tables.Keys; }
        }

        /// <summary>
        /// The bytes of the glyph in the glyf table (empty for a glyph without outline).
        /// </summary>
        public byte[] GetGlyphData(int glyphId)
        {
            // Requires both loca and glyf: a CFF font has no glyf, and the indexer throws
            // KeyNotFoundException.
            TableEntry loca = m_tables["loca"];
            TableEntry glyf = m_tables["glyf"];
            if (glyphId < 0 || glyphId >= m_numGlyphs)
                return new byte[0];

            int start;
            int end;
            // Format 0 stores offsets divided by 2 in 16 bits. For example, entries 10 and 25 give
            // bytes 20 to 50 of glyf. Entry glyphId + 1 supplies the end because loca has one more
            // entry than there are glyphs.
            if (m_indexToLocFormat == 0)
            {
                start = ReadUInt16(m_data, loca.Offset + glyphId * 2) * 2;
                end = ReadUInt16(m_data, loca.Offset + glyphId * 2 + 2) * 2;
            }
            else
            {
                // Any other format value is read as full 32-bit offsets.
                start = (int)readUInt32(m_data, loca.Offset + glyphId * 4);
                end = (int)readUInt32(m_data, loca.Offset + glyphId * 4 + 4);
            }

            // Equal start and end mark a glyph with no outline, such as a space. A start outside
            // glyf also yields an empty array.
            if (end <= start || start >= glyf.Length)
                return new byte[0];

            // Offsets are relative to the glyf table, and the end is clipped to its declared
            // length.
            end = Math.Min(end, glyf.Length);
            byte[] glyph = new byte[end - start];
            Buffer.BlockCopy(m_data, glyf.Offset + start, glyph, 0, glyph.Length);
            return glyph;
        }

        private void readTables()
        {
            // The four tables every face needs. Without them the later reads would fail, so they
            // are rejected up front with a clear exception.
            foreach (string tag in new string[] { "head", "hhea", "maxp", "hmtx" })
            {
                if (!m_tables.ContainsKey(tag))
                    throw new UnsupportedFontException("Unsupported or invalid font.");
            }

            // Non-CFF fonts must have glyf and loca, which guarantees GetGlyphData can find both.
            if (!IsCff && (!m_tables.ContainsKey("glyf") || !m_tables.ContainsKey("loca")))
                throw new UnsupportedFontException("Unsupported or invalid font.");

            readHead();
            // numGlyphs sits at offset 4 of maxp. It must be read before hmtx, which is sized by
            // it.
            m_numGlyphs = ReadUInt16(m_data, m_tables["maxp"].Offset + 4);

            int hhea = m_tables["hhea"].Offset;
            m_ascender = ReadInt16(m_data, hhea + 4);
            m_descender = ReadInt16(m_data, hhea + 6);
            // Ascender, descender and numberOfHMetrics sit at offsets 4, 6 and 34 of hhea.
            int numberOfHMetrics = ReadUInt16(m_data, hhea + 34);

            int hmtx = m_tables["hmtx"].Offset;
            // Clamped to the range 1 to numGlyphs, so the array always has at least one width. For
            // example, 0 becomes 1 and every glyph shares the first width.
            numberOfHMetrics = Math.Max(1, Math.Min(numberOfHMetrics, m_numGlyphs));
            m_advanceWidths = new ushort[Math.Max(m_numGlyphs, numberOfHMetrics)];
            for (int i = 0; i < m_advanceWidths.Length; i++)
            {
                // Each hmtx record is 4 bytes, the advance followed by the side bearing. With 3
                // long metrics and 5 glyphs, glyphs 3 and 4 both read record 2.
                int index = Math.Min(i, numberOfHMetrics - 1);
                m_advanceWidths[i] = (ushort)ReadUInt16(m_data, hmtx + index * 4);
            }

            readOs2();
            readPost();
            readNames();
            // Runs last. A font without a cmap simply leaves m_cmap empty.
            readCmap();
        }

        private void readHead()
        {
            int head = m_tables["head"].Offset;
            // unitsPerEm sits at offset 18. A zero is replaced by 1000 so callers always get a
            // nonzero value.
            m_unitsPerEm = ReadUInt16(m_data, head + 18);
            if (m_unitsPerEm == 0)
                m_unitsPerEm = 1000;

            // The bounding box sits at offsets 36 to 42, macStyle at 44 and indexToLocFormat at
            // 50.
            m_xMin = ReadInt16(m_data, head + 36);
            m_yMin = ReadInt16(m_data, head + 38);
            m_xMax = ReadInt16(m_data, head + 40);
            m_yMax = ReadInt16(m_data, head + 42);
            m_macStyle = ReadUInt16(m_data, head + 44);
            m_indexToLocFormat = ReadInt16(m_data, head + 50);
        }

        private void readOs2()
        {
            TableEntry os2;
            // A table shorter than 68 bytes cannot hold fsSelection at 62, so it is treated as
            // absent and m_hasOs2 stays false.
            if (!m_tables.TryGetValue("OS/2", out os2) || os2.Length < 68)
                return;

            m_hasOs2 = true;
            int o = os2.Offset;
            int version = ReadUInt16(m_data, o);
            // Weight at 4, strikeout size and position at 26 and 28, family class at 30,
            // fsSelection at 62.
            m_weightClass = ReadUInt16(m_data, o + 4);
            m_strikeoutSize = ReadInt16(m_data, o + 26);
            m_strikeoutPosition = ReadInt16(m_data, o + 28);
            m_familyClass = ReadInt16(m_data, o + 30);
            m_fsSelection = ReadUInt16(m_data, o + 62);
            // sCapHeight at 88 exists only from version 2, and only when the table actually
            // reaches 90 bytes.
            if (version >= 2 && os2.Length >= 90)
                m_capHeight = ReadInt16(m_data, o + 88);
        }

        private void readPost()
        {
            TableEntry post;
            if (!m_tables.TryGetValue("post", out post) || post.Length < 16)
                return;

            int o = post.Offset;
            // A 16.16 fixed value: casting to int first keeps the sign, so 0xFFF40000 becomes
            // -786432 / 65536 = -12.0 degrees.
            m_italicAngle = (int)readUInt32(m_data, o + 4) / 65536.0;
            m_underlinePosition = ReadInt16(m_data, o + 8);
            m_underlineThickness = ReadInt16(m_data, o + 10);
            // Any nonzero isFixedPitch value counts as fixed pitch.
            m_fixedPitch = readUInt32(m_data, o + 12) != 0;
        }

        private void readNames()
        {
            TableEntry name;
            if (!m_tables.TryGetValue("name", out name))
                return;

            int o = name.Offset;
            // The record count is at 2 and the string storage offset at 4. Record string offsets
            // are relative to that storage.
            int count = ReadUInt16(m_data, o + 2);
            int storage = o + ReadUInt16(m_data, o + 4);
            // The best record of each name id: Windows English first, then any Windows Unicode,
            // then Macintosh Roman.
            Dictionary<int, int> ranks = new Dictionary<int, int>();
            Dictionary<int, string> names = new Dictionary<int, string>();
            for (int i = 0; i < count; i++)
            {
                // Name records are 12 bytes each, starting at byte 6.
                int r = o + 6 + i * 12;
                int platform = ReadUInt16(m_data, r);
                int encoding = ReadUInt16(m_data, r + 2);
                int language = ReadUInt16(m_data, r + 4);
                int nameId = ReadUInt16(m_data, r + 6);
                int length = ReadUInt16(m_data, r + 8);
                int offset = storage + ReadUInt16(m_data, r + 10);
                // Only family (1), subfamily (2), PostScript name (6) and typographic family (16)
                // are kept.
                if (nameId != 1 && nameId != 2 && nameId != 6 && nameId != 16)
                    continue;

                int rank;
                // Windows records with encodings 0, 1 or 10 rank 3 for US English (0x409) and 2
                // otherwise. Unicode-platform records rank 2, Macintosh Roman records rank 1, and
                // any other record is skipped.
                if (platform == 3 && (encoding == 1 || encoding == 0 || encoding == 10))
                    rank = language == 0x409 ? 3 : 2;
                else if (platform == 0)
                    rank = 2;
                else if (platform == 1 && encoding == 0)
                    rank = 1;
                else
                    continue;

                int previous;
                // Only a strictly higher rank replaces a name, so among records of equal rank the
                // first one wins.
                if (ranks.TryGetValue(nameId, out previous) && previous >= rank)
                    continue;

                // A record past the end of the data is skipped before ranks is updated, so a
                // later, lower-ranked record can still supply that name.
                if (offset + length > m_data.Length)
                    continue;

                // Macintosh Roman bytes are decoded as ISO-8859-1 and every other kind as UTF-16
                // big-endian.
                string value = rank == 1
                    ? Encoding.GetEncoding("iso-8859-1").GetString(m_data, offset, length)
                    : Encoding.BigEndianUnicode.GetString(m_data, offset, length);

                ranks[nameId] = rank;
                names[nameId] = value.Trim();
            }

            // A name id with no usable record leaves its field null, because TryGetValue sets the
            // out value to null.
            names.TryGetValue(1, out m_familyName);
            names.TryGetValue(2, out m_subfamilyName);
            names.TryGetValue(6, out m_postScriptName);
            names.TryGetValue(16, out m_typographicFamilyName);
        }

        private void readCmap()
        {
            // A font without a cmap (as a subset embedded in a PDF) maps no characters.
            TableEntry cmap;
            if (!m_tables.TryGetValue("cmap", out cmap))
                return;

            int o = cmap.Offset;
            // The subtable count is at 2. Encoding records are 8 bytes each from byte 4, and their
            // offsets are relative to the cmap start.
            int count = ReadUInt16(m_data, o + 2);
            int best = -1;
            int bestRank = 0;
            for (int i = 0; i < count; i++)
            {
                int r = o + 4 + i * 8;
                int platform = ReadUInt16(m_data, r);
                int encoding = ReadUInt16(m_data, r + 2);
                int offset = o + (int)readUInt32(m_data, r + 4);
                int format = ReadUInt16(m_data, offset);
                // Preference order: Windows UCS-4 format 12, Unicode format 12, Windows BMP format
                // 4, Unicode format 4, Windows symbol format 4. Any other subtable stays at rank 0
                // and is never chosen.
                int rank = 0;
                if (platform == 3 && encoding == 10 && format == 12)
                    rank = 5;
                else if (platform == 0 && format == 12)
                    rank = 4;
                else if (platform == 3 && encoding == 1 && format == 4)
                    rank = 3;
                else if (platform == 0 && format == 4)
                    rank = 2;
                else if (platform == 3 && encoding == 0 && format == 4)
                    rank = 1;

                // A strict comparison, so the first subtable of the best rank is the one used.
                if (rank > bestRank)
                {
                    bestRank = rank;
                    best = offset;
                }
            }

            if (best < 0)
                return;

            // Dispatches on the format word. Only the Windows symbol choice (rank 1) turns on the
            // symbol mapping.
            if (ReadUInt16(m_data, best) == 12)
                readCmapFormat12(best);
            else
                readCmapFormat4(best, bestRank == 1);
        }

        private void readCmapFormat4(int o, bool symbol)
        {
            // segCountX2 sits at 6. The arrays follow end codes, a 2-byte pad, start codes, deltas
            // and range offsets. For example, with 4 segments they start at o+14, o+24, o+32 and
            // o+40.
            int segCount = ReadUInt16(m_data, o + 6) / 2;
            int ends = o + 14;
            int starts = ends + segCount * 2 + 2;
            int deltas = starts + segCount * 2;
            int rangeOffsets = deltas + segCount * 2;
            for (int s = 0; s < segCount; s++)
            {
                int end = ReadUInt16(m_data, ends + s * 2);
                int start = ReadUInt16(m_data, starts + s * 2);
                int delta = ReadInt16(m_data, deltas + s * 2);
                int rangeOffset = ReadUInt16(m_data, rangeOffsets + s * 2);
                // Stops at 0xFFFF, the end code of the final terminator segment, so that code is
                // never mapped.
                for (int c = start; c <= end && c != 0xFFFF; c++)
                {
                    int gid;
                    if (rangeOffset == 0)
                    {
                        // The delta applies modulo 65536. For example, c = 0x41 with delta -29
                        // gives glyph 36.
                        gid = (c + delta) & 0xFFFF;
                    }
                    else
                    {
                        // idRangeOffset counts from the address of its own word, so the glyph
                        // index is found that many bytes further on, plus 2 bytes per code after
                        // the segment start.
                        int address = rangeOffsets + s * 2 + rangeOffset + (c - start) * 2;
                        if (address + 1 >= m_data.Length)
                            continue;

                        gid = ReadUInt16(m_data, address);
                        // The delta is added only to a nonzero glyph index read from the array, so
                        // 0 stays the missing glyph.
                        if (gid != 0)
                            gid = (gid + delta) & 0xFFFF;
                    }

                    // Unmapped codes are never stored, so GetGlyphId returns 0 for them through
                    // its lookup failing.
                    if (gid == 0)
                        continue;

                    // A symbol font maps its codes to U+F000 and up; the codes themselves map too.
                    m_cmap[c] = gid;
                    // An existing mapping for the low code wins. For example, 0xF041 also gives
                    // 0x41 its glyph unless 0x41 is already mapped.
                    if (symbol && c >= 0xF000 && c <= 0xF0FF && !m_cmap.ContainsKey(c - 0xF000))
                        m_cmap[c - 0xF000] = gid;
                }
            }
        }

        private void readCmapFormat12(int o)
        {
            // numGroups sits at 12, after format, reserved, length and language. Groups are 12
            // bytes each from byte 16.
            int groups = (int)readUInt32(m_data, o + 12);
            for (int g = 0; g < groups; g++)
            {
                int r = o + 16 + g * 12;
                int start = (int)readUInt32(m_data, r);
                int end = (int)readUInt32(m_data, r + 4);
                int gid = (int)readUInt32(m_data, r + 8);
                // Glyph ids run consecutively through the group: 0x41 to 0x43 starting at glyph 10
                // maps to 10, 11 and 12. Codes above 0x10FFFF are cut off, and later groups
                // overwrite earlier ones.
                for (int c = start; c <= end && c <= 0x10FFFF; c++, gid++)
                    m_cmap[c] = gid;
            }
        }

        private static int getFaceOffset(byte[] data, int faceIndex)
        {
            // Fewer than 12 bytes cannot hold either header, so such data is rejected before any
            // read.
            if (data.Length < 12)
                throw new UnsupportedFontException("Unsupported or invalid font.");

            // A plain font always starts at 0, whatever faceIndex is.
            if (readTag(data, 0) != "ttcf")
                return 0;

            int count = (int)readUInt32(data, 8);
            // An index at or past the collection's face count is rejected.
            if (faceIndex >= count)
                throw new UnsupportedFontException("Unsupported or invalid font.");

            // Face offsets follow the header as 32-bit values starting at byte 12.
            return (int)readUInt32(data, 12 + faceIndex * 4);
        }

        private static Dictionary<string, TableEntry> readTableDirectory(byte[] data, int offset)
        {
            uint version = readUInt32(data, offset);
            // Only the three accepted sfnt version values pass. Any other first word, including
            // one from a bad face offset, throws.
            if (version != 0x00010000 && version != 0x4F54544F && version != 0x74727565)
                throw new UnsupportedFontException("Unsupported or invalid font.");

            // numTables sits at 4. Each 16-byte record from byte 12 holds the tag, checksum,
            // offset and length, and the checksum is not read.
            int count = ReadUInt16(data, offset + 4);
            Dictionary<string, TableEntry> tables = new Dictionary<string, TableEntry>();
            for (int i = 0; i < count; i++)
            {
                int r = offset + 12 + i * 16;
                TableEntry entry = new TableEntry();
                entry.Offset = (int)readUInt32(data, r + 8);
                entry.Length = (int)readUInt32(data, r + 12);
                // A table whose offset lies past the data, or is negative after the cast, is left
                // out and counts as missing. A duplicate tag keeps the last record.
                if (entry.Offset < 0 || entry.Offset > data.Length)
                    continue;

                tables[readTag(data, r)] = entry;
            }

            return tables;
        }

        private static string readTag(byte[] data, int offset)
        {
            // Each byte becomes one char, so tags keep padding spaces, as in "CFF ".
            return new string(new char[] { (char)data[offset], (char)data[offset + 1], (char)data[offset + 2], (char)data[offset + 3] });
        }

        internal static int ReadUInt16(byte[] data, int offset)
        {
            // Big-endian, returned as a non-negative int from 0 to 65535.
            return (data[offset] << 8) | data[offset + 1];
        }

        internal static int ReadInt16(byte[] data, int offset)
        {
            // Sign comes from the short cast: 0xFFFE gives -2.
            return (short)ReadUInt16(data, offset);
        }

        private static uint readUInt32(byte[] data, int offset)
        {
            // Big-endian. Callers that cast the result to int get negative values above
            // 0x7FFFFFFF.
            return ((uint)data[offset] << 24) | ((uint)data[offset + 1] << 16) | ((uint)data[offset + 2] << 8) | data[offset + 3];
        }
    }
}
