/*
 * Reads a composite font from a document so its shown strings can be measured and drawn.
 * PdfStringToText drives the work: GetCid reads each code and its CID, getUnicode finds the code's
 * text, GetGlyph turns the CID into a glyph and GetCidWidth gives the width. The /Encoding, /W,
 * /CIDToGIDMap, descriptor and face are each read on first use and cached in the fields, so the
 * first caller pays the cost and later calls reuse the results. A copy made through the protected
 * constructor starts with empty caches. Showing new text with such a font is refused.
 */
using System;
using System.Collections.Generic;
using System.IO;

using BitMiracle.FreeType.Classic;
using BitMiracle.Quaralix.Pdf.Internal.Core;
using BitMiracle.Quaralix.Pdf.Internal.Encodings;
using BitMiracle.Quaralix.Pdf.Internal.Fonts.Simple;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Pdf.Internal.Text;

namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
    /// <summary>
    /// A composite font (/Subtype /Type0): the /Encoding CMap turns the bytes of a shown string
    /// into codes and CIDs; the descendant CIDFont gives the widths (/W, /DW), the descriptor
    /// and the glyphs (/CIDToGIDMap for CIDFontType2).
    /// </summary>
    internal partial class Type0FontDictionary : FontDictionary
    {
        private static readonly LogWrapper Log = new LogWrapper("Type0FontDictionary");

        /// <summary>
        /// Created on first access to FontDescriptor and never null after that.
        /// </summary>
        private FontDescriptor m_descriptor;
        /// <summary>
        /// CID to width, filled by parseWidths together with m_defaultWidth; null means the widths
        /// have not been read yet.
        /// </summary>
        private Dictionary<int, int> m_widths;
        private int m_defaultWidth;
        /// <summary>
        /// Parsed from an /Encoding stream; stays null when /Encoding is a name, is missing or
        /// fails to parse.
        /// </summary>
        private CMap m_cmap;
        /// <summary>
        /// Set only when /Encoding is a name, such as a predefined CMap.
        /// </summary>
        private PredefinedCMapEncoder m_predefined;
        /// <summary>
        /// Set before reading starts, so a failed parse is not tried again on every call.
        /// </summary>
        private bool m_encodingRead;
        /// <summary>
        /// Null both before reading and when no map stream exists; m_cidToGidRead tells the two
        /// cases apart.
        /// </summary>
        private int[] m_cidToGid;
        private bool m_cidToGidRead;
        private FT_Face m_face;

        public Type0FontDictionary(ICore provider, ParsedFont owner, PdfDictionaryImpl fontDictionary)
            : base(provider, owner, fontDictionary)
        {
        }

        protected Type0FontDictionary(ICore provider, FontImpl owner, Type0FontDictionary originalFont, CopiedIndirectObjects copiedObjects)
            : base(provider, owner, originalFont, copiedObjects)
        {
        }

        /// <summary>
        /// The descendant CIDFont dictionary, or null when the font has none.
        /// </summary>
        public PdfDictionaryImpl DescendantFont
        {
            get
            {
                // Only the first descendant is used.
                PdfArrayImpl descendants = Dictionary.GetArray("DescendantFonts", m_provider);
                if (descendants == null || descendants.Count == 0)
                    return null;

                return m_provider.GetDictionary(descendants[0]);
            }
        }

        /// <summary>
        /// The descriptor of the descendant font.
        /// </summary>
        public override FontDescriptor FontDescriptor
        {
            get
            {
                if (m_descriptor == null)
                {
                    PdfDictionaryImpl descendant = DescendantFont;
                    PdfDictionaryImpl descriptor = descendant != null ? descendant.GetDictionary("FontDescriptor", m_provider) : null;
                    // Created even when the descendant or its descriptor is missing, so callers
                    // get an object rather than null.
                    m_descriptor = new FontDescriptor(m_provider, descriptor, BaseFont);
                }

                return m_descriptor;
            }
        }

        public override bool IsVertical
        {
            get
            {
                // Must run first, because m_cmap is only set by readEncoding.
                readEncoding();
                if (m_cmap != null)
                    return m_cmap.WMode == 1;

                // Without a parsed CMap, the name decides: "Identity-V" is vertical, "Identity-H"
                // is not.
                string name = Dictionary.GetNameValue("Encoding", m_provider);
                return name != null && name.EndsWith("-V", StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// The face of the descendant's font program, or of a substitute when none is embedded.
        /// </summary>
        public override FT_Face Face
        {
            get
            {
                if (m_face == null)
                {
                    m_face = loadFace(FontDescriptor.AvailableFontBytes,
                        FontDescriptor.Serif, FontDescriptor.Bold, FontDescriptor.Italic, FontDescriptor.BBox.Width);
                }

                return m_face;
            }
        }

        /// <summary>
        /// The width of a CID: from /W, else /DW (1000 by default).
        /// </summary>
        public override int GetCharWidth(char ch)
        {
            // The character is widened to int and taken as a CID.
            return GetCidWidth(ch);
        }

        public int GetCidWidth(int cid)
        {
            if (m_widths == null)
                parseWidths();

            int width;
            // CIDs absent from /W take the default: with /DW 500 and /W [3 [250]], CID 3 is 250
            // wide and CID 4 is 500 wide.
            if (m_widths.TryGetValue(cid, out width))
                return width;

            return m_defaultWidth;
        }

        /// <summary>
        /// Splits the bytes of a shown string into codes (by the CMap's codespace ranges; two
        /// bytes for Identity-H/V and the other predefined CMaps), with each code's CID, width,
        /// glyph and Unicode text (from /ToUnicode).
        /// </summary>
        public override TextChunk PdfStringToText(PdfStringImpl pdftext)
        {
            byte[] bytes = pdftext.UnescapedBytes;
            // The capacity assumes about two bytes per code.
            List<ExtendedGlyph> glyphs = new List<ExtendedGlyph>(bytes.Length / 2 + 1);
            for (int i = 0; i < bytes.Length;)
            {
                int length;
                int code;
                int cid = GetCid(bytes, i, out code, out length);

                ArraySegment<byte> raw = new ArraySegment<byte>(bytes, i, length);
                string text = getUnicode(code);
                // Only a one-byte code 32 counts as a space, the case word spacing applies to.
                bool space = length == 1 && bytes[i] == 32;
                // The Unicode text goes to GetGlyph so a substitute face can find the glyph by
                // character.
                glyphs.Add(new ExtendedGlyph(GetGlyph(cid, text), GetCidWidth(cid), 0, 0, raw, text, space, m_owner));
                i += length;
            }

            return new TextChunk(glyphs.ToArray());
        }

        /// <summary>
        /// Reads the code that starts at <paramref name="offset"/> and returns its CID.
        /// </summary>
        public int GetCid(byte[] bytes, int offset, out int code, out int length)
        {
            readEncoding();
            // An embedded CMap with codespace ranges decides how many bytes each code takes; a
            // code with no CID mapping gets CID 0.
            if (m_cmap != null && m_cmap.HasCodespace)
            {
                code = m_cmap.ReadCode(bytes, offset, out length);
                int cid;
                if (!m_cmap.TryGetCid(code, length, out cid))
                    cid = 0;

                return cid;
            }

            // Without such a CMap, codes are two bytes long, or one for a lone last byte of an
            // odd-length string.
            length = Math.Min(2, bytes.Length - offset);
            code = CMap.ToCode(bytes, offset, length);

            // A predefined CMap is asked only for full two-byte codes, and its answer is used only
            // when it is a single CID; in every other case the code itself is the CID.
            if (m_predefined != null && length == 2)
            {
                string cids = m_predefined.GetCIDs(new byte[] { bytes[offset], bytes[offset + 1] });
                if (cids.Length == 1)
                    return cids[0];
            }

            return code;
        }

        /// <summary>
        /// The glyph of a CID: for CIDFontType2, through /CIDToGIDMap (Identity by default);
        /// for CIDFontType0, the CID itself. A font shown through a substitute finds the glyph
        /// of the code's Unicode text.
        /// </summary>
        public Glyph GetGlyph(int cid, string unicode)
        {
            FontDescriptor descriptor = FontDescriptor;
            if (descriptor.IsEmbedded)
            {
                PdfDictionaryImpl descendant = DescendantFont;
                if (descendant != null && descendant.GetNameValue("Subtype", m_provider) == "CIDFontType2")
                {
                    // The map is read once; a CID past its end gives glyph 0. With 100 entries,
                    // CID 150 yields glyph 0.
                    int[] map = readCidToGid();
                    if (map != null)
                        return new Glyph(cid < map.Length ? map[cid] : 0);
                }

                // Identity (no map stream) and CIDFontType0 both use the CID as the glyph.
                return new Glyph(cid);
            }

            FT_Face face = Face;
            // A substitute face is searched by Unicode text; multi-character text, or a face
            // without a Unicode charmap, falls through to glyph 0.
            if (unicode != null && unicode.Length == 1 && FT_Face.FT_Select_Charmap(face, FT_Encoding.FT_ENCODING_UNICODE) == 0)
                return new Glyph(FT_Face.FT_Get_Char_Index(face, unicode[0]));

            return new Glyph(0);
        }

        public override PdfStringImpl TextToPdfString(string text)
        {
            throw new CannotShowTextException("Can not show text '" + text + "' using a composite font read from the document.");
        }

        public override FontDictionary Copy(IDocument newDocument, FontImpl owner, CopiedIndirectObjects copiedObjects)
        {
            return new Type0FontDictionary(newDocument, owner, this, copiedObjects);
        }

        private string getUnicode(int code)
        {
            ToUnicodeStream toUnicode = ToUnicode;
            string text;
            // /ToUnicode wins over the Unicode mapping of the encoding CMap; a code found in
            // neither gets ParserUtils' placeholder.
            if (toUnicode != null && toUnicode.TryGetUnicode(code, out text))
                return text;

            if (m_cmap != null && m_cmap.Unicode.TryGetUnicode(code, out text))
                return text;

            // ParserUtils' placeholder for a code without Unicode text
            ParserUtils.GetUnicodeSymbol(toUnicode ?? new ToUnicodeStream(), (ushort)code, out text);
            return text;
        }

        private void readEncoding()
        {
            if (m_encodingRead)
                return;

            // The flag is set before the work, so an exception in parsing still marks the encoding
            // as read.
            m_encodingRead = true;
            PdfObjectImpl encoding = m_provider.GetDirectObject(Dictionary["Encoding"]);
            if (encoding == null)
                return;

            if (encoding.IsName)
            {
                // A named encoding leaves m_cmap null, so GetCid takes its two-byte path.
                m_predefined = new PredefinedCMapEncoder(((PdfNameImpl)encoding).Value);
                return;
            }

            PdfStreamImpl stream = encoding as PdfStreamImpl;
            if (stream == null)
                return;

            try
            {
                m_cmap = CMap.Parse(stream.GetDecodedStream(m_provider));
            }
            catch (PdfException e)
            {
                // After the error is logged, m_cmap stays null and codes are read by the two-byte
                // path.
                Log.Error(Dictionary, "Failed to read the /Encoding CMap", e);
            }
        }

        private void parseWidths()
        {
            m_widths = new Dictionary<int, int>();
            // Defaults are set first, so a font without a descendant still reports 1000 for every
            // CID.
            m_defaultWidth = 1000;

            PdfDictionaryImpl descendant = DescendantFont;
            if (descendant == null)
                return;

            m_defaultWidth = (int)descendant.GetOptionalNumber("DW", 1000, m_provider);
            PdfArrayImpl w = descendant.GetArray("W", m_provider);
            if (w == null)
                return;

            // Entries are either "c [w1 w2 ...]" (widths of c, c+1, ...) or "cfirst clast w".
            for (int i = 0; i < w.Count;)
            {
                // A non-number at an entry start, or a lone last element, ends parsing and keeps
                // the widths read so far.
                PdfNumberImpl first = m_provider.GetNumber(w[i]);
                if (first == null || i + 1 >= w.Count)
                    break;

                PdfArrayImpl list = m_provider.GetArray(w[i + 1]);
                if (list != null)
                {
                    for (int j = 0; j < list.Count; j++)
                    {
                        double width = list.GetReal(j, m_provider);
                        // A skipped entry still uses up a CID: [10 [500 x 600]] where x reads as
                        // NaN gives CID 10 width 500 and CID 12 width 600.
                        if (!double.IsNaN(width))
                            m_widths[(int)first.IntValue + j] = (int)width;
                    }

                    i += 2;
                    continue;
                }

                if (i + 2 >= w.Count)
                    break;

                PdfNumberImpl last = m_provider.GetNumber(w[i + 1]);
                PdfNumberImpl value = m_provider.GetNumber(w[i + 2]);
                // A range must cover at most 0x10000 CIDs; "10 20 600" sets 11 CIDs to 600, while
                // a reversed range passes the check but sets none.
                if (last != null && value != null && last.IntValue - first.IntValue < 0x10000)
                {
                    for (long cid = first.IntValue; cid <= last.IntValue; cid++)
                        m_widths[(int)cid] = (int)value.RealValue;
                }

                // An invalid range still uses up its three elements, so the entries after it are
                // read in step.
                i += 3;
            }
        }

        /// <summary>
        /// The /CIDToGIDMap stream as an array (two bytes per CID); null for Identity.
        /// </summary>
        private int[] readCidToGid()
        {
            if (m_cidToGidRead)
                return m_cidToGid;

            m_cidToGidRead = true;
            PdfDictionaryImpl descendant = DescendantFont;
            PdfStreamImpl stream = descendant != null ? descendant.GetStream("CIDToGIDMap", m_provider) : null;
            // No stream means the identity mapping, which GetGlyph handles by using the CID.
            if (stream == null)
                return null;

            using (MemoryStream ms = new MemoryStream())
            {
                Stream decoded = stream.GetDecodedStream(m_provider);
                // Rewinding to the start ensures the whole decoded stream is copied.
                decoded.Position = 0;
                decoded.CopyTo(ms);
                byte[] bytes = ms.ToArray();
                // An odd trailing byte is dropped: a 5-byte stream gives 2 entries.
                m_cidToGid = new int[bytes.Length / 2];
                for (int i = 0; i < m_cidToGid.Length; i++)
                    m_cidToGid[i] = (bytes[2 * i] << 8) | bytes[2 * i + 1];
            }

            return m_cidToGid;
        }
    }
}
