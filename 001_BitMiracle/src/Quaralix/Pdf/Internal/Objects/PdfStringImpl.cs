using System;
using System.IO;
using System.Text;

using BitMiracle.Quaralix.Pdf.Internal.Core;
using BitMiracle.Quaralix.Pdf.Internal.Encryption;
using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.Pdf.Internal.Objects
{
    /// <summary>
    /// A string object. It holds the bytes of the string (decrypted, once read from an encrypted
    /// document) and whether it is written in hexadecimal form. Text strings are
    /// UTF-16BE with a byte order mark, or PDFDocEncoding.
    /// </summary>
    internal partial class PdfStringImpl : PdfObjectImpl
    {
        private static readonly byte[] Utf16BigEndianMark = new byte[] { 0xFE, 0xFF };
        private static readonly byte[] Utf8Mark = new byte[] { 0xEF, 0xBB, 0xBF };

        private byte[] m_bytes;
        private bool m_hex;

        /// <summary>
        /// Creates a string from the bytes the parser found between the delimiters: the digits
        /// of a hexadecimal string, or the content of a literal string (with its escape
        /// sequences when <paramref name="containsEscapes"/> is set).
        /// </summary>
        public PdfStringImpl(byte[] rawData, bool containsEscapes, bool hex)
        {
            if (rawData == null)
                throw new ArgumentNullException("rawData");

            m_hex = hex;
            if (hex)
            {
                m_bytes = hexToBytes(rawData);
            }
            else
            {
                byte[] literal = normalizeLineEnds(rawData);
                m_bytes = containsEscapes ? StringUtils.ReplaceOctalsAndUnescape(literal) : literal;
            }
        }

        /// <summary>
        /// Creates a text string: in PDFDocEncoding when every character has a code there,
        /// otherwise in UTF-16BE with a byte order mark.
        /// </summary>
        public PdfStringImpl(string value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            m_bytes = EncodeText(value);
        }

        /// <summary>
        /// Creates a string holding the given bytes as they are.
        /// </summary>
        public PdfStringImpl(byte[] bytes)
        {
            if (bytes == null)
                throw new ArgumentNullException("bytes");

            m_bytes = bytes;
        }

        public override bool IsString
        {
            get { return true; }
        }

        /// <summary>
        /// True when the string is written in hexadecimal form.
        /// </summary>
        public bool IsHex
        {
            get { return m_hex; }
            set { m_hex = value; }
        }

        /// <summary>
        /// The text of the string: decoded from UTF-16BE (or UTF-8) when the bytes start with a
        /// byte order mark, otherwise from PDFDocEncoding.
        /// </summary>
        public string Value
        {
            get { return DecodeText(m_bytes); }
        }

        /// <summary>
        /// The bytes of the string, with escape sequences or hexadecimal digits resolved (the
        /// array itself, not a copy).
        /// </summary>
        public byte[] Bytes
        {
            get { return m_bytes; }
        }

        /// <summary>
        /// The same as <see cref="Bytes"/>.
        /// </summary>
        public byte[] UnescapedBytes
        {
            get { return m_bytes; }
        }

        public int Length
        {
            get { return m_bytes.Length; }
        }

        /// <summary>
        /// Creates a string written in hexadecimal form, e.g. for the file identifiers.
        /// </summary>
        public static PdfStringImpl CreateHexString(byte[] bytes)
        {
            PdfStringImpl result = new PdfStringImpl(bytes);
            result.m_hex = true;
            return result;
        }

        public static byte[] EncodeText(string text)
        {
            if (StringUtils.PdfDocEncoding.CanEncode(text))
                return StringUtils.PdfDocEncoding.GetBytes(text);

            byte[] unicode = Encoding.BigEndianUnicode.GetBytes(text);
            byte[] result = new byte[unicode.Length + 2];
            result[0] = Utf16BigEndianMark[0];
            result[1] = Utf16BigEndianMark[1];
            Buffer.BlockCopy(unicode, 0, result, 2, unicode.Length);
            return result;
        }

        public static string DecodeText(byte[] bytes)
        {
            if (Utils.ArePartiallyEqual(bytes, Utf16BigEndianMark, Utf16BigEndianMark.Length))
            {
                // An odd trailing byte is dropped.
                int count = (bytes.Length - 2) & ~1;
                return Encoding.BigEndianUnicode.GetString(bytes, 2, count);
            }

            if (Utils.ArePartiallyEqual(bytes, Utf8Mark, Utf8Mark.Length))
                return Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3);

            return StringUtils.PdfDocEncoding.GetString(bytes);
        }

        /// <summary>
        /// Returns the bytes of the string (the array itself, not a copy).
        /// </summary>
        public byte[] GetBytes()
        {
            return m_bytes;
        }

        /// <summary>
        /// Replaces the bytes with their decryption. The key must be set up for the object that
        /// holds the string.
        /// </summary>
        public void Decrypt(Encryptor decryptor)
        {
            m_bytes = decryptor.DecryptString(m_bytes);
        }

        public override int GetHashCode()
        {
            int hash = 17;
            unchecked
            {
                hash = hash * 23 + '('.GetHashCode();
                foreach (byte b in m_bytes)
                    hash = hash * 23 + b;
            }

            return hash;
        }

        public override PdfObjectImpl Clone(CopiedIndirectObjects copiedObjects)
        {
            PdfStringImpl copy = new PdfStringImpl((byte[])m_bytes.Clone());
            copy.m_hex = m_hex;
            if (Indirect && copiedObjects != null)
                copiedObjects.Add(ID, copy);

            return copy;
        }

        /// <summary>
        /// Writes the string, encrypted with the encryptor of the context when there is one: in
        /// hexadecimal form, or as a literal string with ( ) \ and the control characters escaped.
        /// </summary>
        public override void Write(SaveContext context)
        {
            byte[] bytes = m_bytes;
            if (context.Encryptor != null)
                bytes = context.Encryptor.EncryptString(bytes);

            Stream output = context.Stream;
            if (m_hex)
            {
                byte[] hex = StringUtils.ByteArrayToHexBytes(bytes);
                output.WriteByte((byte)'<');
                output.Write(hex, 0, hex.Length);
                output.WriteByte((byte)'>');
                return;
            }

            byte[] literal = EscapeLiteral(bytes);
            output.WriteByte((byte)'(');
            output.Write(literal, 0, literal.Length);
            output.WriteByte((byte)')');
        }

        /// <summary>
        /// Returns the content of a literal string for the given bytes (without the enclosing
        /// parentheses).
        /// </summary>
        public static byte[] EscapeLiteral(byte[] bytes)
        {
            MemoryStream result = new MemoryStream(bytes.Length + 8);
            foreach (byte b in bytes)
            {
                switch (b)
                {
                    case (byte)'(':
                    case (byte)')':
                    case (byte)'\\':
                        result.WriteByte((byte)'\\');
                        result.WriteByte(b);
                        break;

                    case (byte)'\r':
                        result.WriteByte((byte)'\\');
                        result.WriteByte((byte)'r');
                        break;

                    case (byte)'\n':
                        result.WriteByte((byte)'\\');
                        result.WriteByte((byte)'n');
                        break;

                    case (byte)'\t':
                        result.WriteByte((byte)'\\');
                        result.WriteByte((byte)'t');
                        break;

                    case (byte)'\b':
                        result.WriteByte((byte)'\\');
                        result.WriteByte((byte)'b');
                        break;

                    case (byte)'\f':
                        result.WriteByte((byte)'\\');
                        result.WriteByte((byte)'f');
                        break;

                    default:
                        result.WriteByte(b);
                        break;
                }
            }

            return result.ToArray();
        }

        public override string ToString()
        {
            return Value;
        }

        protected override bool isEqualToImpl(PdfObjectImpl other)
        {
            PdfStringImpl otherString = other as PdfStringImpl;
            return otherString != null && Utils.AreEqual(m_bytes, 0, otherString.m_bytes, 0);
        }

        /// <summary>
        /// An end-of-line inside a literal string that is not escaped stands for a single line
        /// feed, whether it is CR, LF or CR LF. Escaped bytes (and an escaped line break, which
        /// the unescaping removes) are kept as they are.
        /// </summary>
        private static byte[] normalizeLineEnds(byte[] raw)
        {
            if (Array.IndexOf(raw, (byte)'\r') < 0)
                return raw;

            MemoryStream result = new MemoryStream(raw.Length);
            for (int i = 0; i < raw.Length; i++)
            {
                byte b = raw[i];
                if (b == (byte)'\\' && i + 1 < raw.Length)
                {
                    result.WriteByte(b);
                    result.WriteByte(raw[++i]);
                    if (raw[i] == (byte)'\r' && i + 1 < raw.Length && raw[i + 1] == (byte)'\n')
                        result.WriteByte(raw[++i]);

                    continue;
                }

                if (b == (byte)'\r')
                {
                    result.WriteByte((byte)'\n');
                    if (i + 1 < raw.Length && raw[i + 1] == (byte)'\n')
                        i++;

                    continue;
                }

                result.WriteByte(b);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Decodes hexadecimal digits; white-space is skipped, and a final odd digit counts as if
        /// followed by 0.
        /// </summary>
        private static byte[] hexToBytes(byte[] digits)
        {
            byte[] result = new byte[(digits.Length + 1) / 2];
            int count = 0;
            int high = -1;
            foreach (byte b in digits)
            {
                int value = HexValue(b);
                if (value < 0)
                    continue;

                if (high < 0)
                {
                    high = value;
                }
                else
                {
                    result[count++] = (byte)((high << 4) | value);
                    high = -1;
                }
            }

            if (high >= 0)
                result[count++] = (byte)(high << 4);

            if (count == result.Length)
                return result;

            byte[] trimmed = new byte[count];
            Buffer.BlockCopy(result, 0, trimmed, 0, count);
            return trimmed;
        }

        /// <summary>
        /// The value of a hexadecimal digit, or -1 for any other byte.
        /// </summary>
        public static int HexValue(byte b)
        {
            if (b >= '0' && b <= '9')
                return b - '0';

            if (b >= 'a' && b <= 'f')
                return b - 'a' + 10;

            if (b >= 'A' && b <= 'F')
                return b - 'A' + 10;

            return -1;
        }
    }
}
