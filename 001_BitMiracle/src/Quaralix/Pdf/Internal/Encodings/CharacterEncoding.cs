using System;
using System.Collections.Generic;
using System.Text;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Encodings
{
    /// <summary>
    /// A named single-byte encoding: PDFDocEncoding, the encoding of text strings that do not
    /// start with a UTF-16 byte order mark, or an encoding of a simple font (StandardEncoding,
    /// WinAnsiEncoding, MacRomanEncoding, the built-in encodings of Symbol and ZapfDingbats),
    /// possibly changed by a /Differences array.
    /// </summary>
    internal partial class CharacterEncoding : ICharacterEncoding
    {
        /// <summary>
        /// The characters of PDFDocEncoding that differ from ISO Latin-1, for codes 0x18..0x1F
        /// and 0x80..0xA0.
        /// </summary>
        private static readonly KeyValuePair<byte, char>[] PdfDocDifferences = new KeyValuePair<byte, char>[]
        {
            pair(0x18, '\u02D8'), pair(0x19, '\u02C7'), pair(0x1A, '\u02C6'), pair(0x1B, '\u02D9'),
            pair(0x1C, '\u02DD'), pair(0x1D, '\u02DB'), pair(0x1E, '\u02DA'), pair(0x1F, '\u02DC'),
            pair(0x80, '\u2022'), pair(0x81, '\u2020'), pair(0x82, '\u2021'), pair(0x83, '\u2026'),
            pair(0x84, '\u2014'), pair(0x85, '\u2013'), pair(0x86, '\u0192'), pair(0x87, '\u2044'),
            pair(0x88, '\u2039'), pair(0x89, '\u203A'), pair(0x8A, '\u2212'), pair(0x8B, '\u2030'),
            pair(0x8C, '\u201E'), pair(0x8D, '\u201C'), pair(0x8E, '\u201D'), pair(0x8F, '\u2018'),
            pair(0x90, '\u2019'), pair(0x91, '\u201A'), pair(0x92, '\u2122'), pair(0x93, '\uFB01'),
            pair(0x94, '\uFB02'), pair(0x95, '\u0141'), pair(0x96, '\u0152'), pair(0x97, '\u0160'),
            pair(0x98, '\u0178'), pair(0x99, '\u017D'), pair(0x9A, '\u0131'), pair(0x9B, '\u0142'),
            pair(0x9C, '\u0153'), pair(0x9D, '\u0161'), pair(0x9E, '\u017E'), pair(0xA0, '\u20AC'),
        };

        /// <summary>
        /// Codes that PDFDocEncoding leaves undefined; they decode as their Latin-1 characters,
        /// and those characters cannot be encoded.
        /// </summary>
        private static readonly byte[] PdfDocUndefined = new byte[] { 0x7F, 0x9F, 0xAD };

        private readonly string[] m_toUnicode = new string[256];
        private readonly string[] m_glyphNames;
        private readonly bool[] m_differences;
        private readonly Dictionary<char, byte> m_fromUnicode = new Dictionary<char, byte>();

        public CharacterEncoding(string name)
        {
            if (name == "PDFDocEncoding")
            {
                for (int i = 0; i < 256; i++)
                    m_toUnicode[i] = ((char)i).ToString();

                foreach (KeyValuePair<byte, char> difference in PdfDocDifferences)
                    m_toUnicode[difference.Key] = difference.Value.ToString();

                for (int i = 0; i < 256; i++)
                {
                    if (Array.IndexOf(PdfDocUndefined, (byte)i) < 0)
                        m_fromUnicode[m_toUnicode[i][0]] = (byte)i;
                }

                return;
            }

            string[] names = getTable(name);
            if (names == null)
                throw new ArgumentException("Unsupported character encoding: " + name, "name");

            m_glyphNames = (string[])names.Clone();
            update();
        }

        /// <summary>
        /// The encoding <paramref name="baseEncoding"/> with the glyph names of a /Differences
        /// array: a code followed by the names of that code and the next ones.
        /// </summary>
        public CharacterEncoding(CharacterEncoding baseEncoding, PdfArrayImpl differences, ICore provider)
        {
            m_glyphNames = baseEncoding.m_glyphNames != null ? (string[])baseEncoding.m_glyphNames.Clone() : new string[256];
            m_differences = new bool[256];

            int code = 0;
            for (int i = 0; i < differences.Count; i++)
            {
                PdfObjectImpl item = provider.GetDirectObject(differences[i]);
                if (item == null)
                    continue;

                if (item.IsNumber)
                {
                    code = (int)((PdfNumberImpl)item).IntValue;
                }
                else if (item.IsName)
                {
                    if (code >= 0 && code < 256)
                    {
                        m_glyphNames[code] = ((PdfNameImpl)item).Value;
                        m_differences[code] = true;
                    }

                    code++;
                }
            }

            update();
        }

        /// <summary>
        /// The names a font's /Encoding or /BaseEncoding may give, plus the built-in encodings
        /// of the Symbol and ZapfDingbats fonts.
        /// </summary>
        public static bool IsKnown(string name)
        {
            return name == "PDFDocEncoding" || getTable(name) != null;
        }

        /// <summary>
        /// The glyph name of a code, or null where the encoding gives none (always null for
        /// PDFDocEncoding).
        /// </summary>
        public string GetGlyphName(byte code)
        {
            return m_glyphNames != null ? m_glyphNames[code] : null;
        }

        /// <summary>
        /// True when a /Differences array gave the glyph name of the code.
        /// </summary>
        public bool IsDifference(byte code)
        {
            return m_differences != null && m_differences[code];
        }

        public string GetString(byte[] bytes)
        {
            return GetString(bytes, 0, bytes.Length);
        }

        public string GetString(byte[] bytes, int offset, int count)
        {
            StringBuilder sb = new StringBuilder(count);
            for (int i = 0; i < count; i++)
                sb.Append(m_toUnicode[bytes[offset + i]]);

            return sb.ToString();
        }

        /// <summary>
        /// Returns true when every character of the text has a code in this encoding.
        /// </summary>
        public bool CanEncode(string text)
        {
            foreach (char ch in text)
            {
                if (!m_fromUnicode.ContainsKey(ch))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Encodes the text; characters without a code become '?'.
        /// </summary>
        public byte[] GetBytes(string text)
        {
            byte[] result = new byte[text.Length];
            for (int i = 0; i < text.Length; i++)
            {
                byte code;
                result[i] = m_fromUnicode.TryGetValue(text[i], out code) ? code : (byte)'?';
            }

            return result;
        }

        /// <summary>
        /// Fills the Unicode text of each code from the glyph names; a code without a known
        /// name stands for its Latin-1 character.
        /// </summary>
        private void update()
        {
            for (int i = 255; i >= 0; i--)
            {
                string text = GlyphNames.ToUnicode(m_glyphNames[i]);
                m_toUnicode[i] = text ?? ((char)i).ToString();
                if (text != null && text.Length == 1)
                    m_fromUnicode[text[0]] = (byte)i;
            }
        }

        private static string[] getTable(string name)
        {
            switch (name)
            {
                case "StandardEncoding":
                    return EncodingTables.Standard;
                case "WinAnsiEncoding":
                    return EncodingTables.WinAnsi;
                case "MacRomanEncoding":
                    return EncodingTables.MacRoman;
                case "Symbol":
                case "SymbolEncoding":
                    return EncodingTables.Symbol;
                case "ZapfDingbats":
                case "ZapfDingbatsEncoding":
                    return EncodingTables.ZapfDingbats;
                default:
                    return null;
            }
        }

        private static KeyValuePair<byte, char> pair(byte code, char ch)
        {
            return new KeyValuePair<byte, char>(code, ch);
        }
    }
}
