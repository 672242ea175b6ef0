using System.Collections.Generic;
using System.IO;

namespace BitMiracle.Quaralix.Pdf.Internal.Encodings
{
    /// <summary>
    /// A CMap: how the bytes of a shown string split into character codes (codespace ranges),
    /// and the CIDs or the Unicode text the codes stand for.
    /// </summary>
    internal sealed partial class CMap
    {
        private struct CodeRange
        {
            public byte[] Low;
            public byte[] High;
        }

        private struct CidRange
        {
            public int Length;
            public int Low;
            public int High;
            public int Cid;
        }

        private readonly List<CodeRange> m_codespace = new List<CodeRange>();
        private readonly List<CidRange> m_cidRanges = new List<CidRange>();
        private readonly ToUnicodeStream m_unicode = new ToUnicodeStream();

        /// <summary>
        /// 0 for horizontal writing, 1 for vertical.
        /// </summary>
        public int WMode
        {
            get;
            set;
        }

        /// <summary>
        /// The Unicode mappings (bfchar, bfrange) of the CMap.
        /// </summary>
        public ToUnicodeStream Unicode
        {
            get { return m_unicode; }
        }

        public bool HasCodespace
        {
            get { return m_codespace.Count != 0; }
        }

        public static CMap Parse(Stream stream)
        {
            CMap cmap = new CMap();
            CMapParser.Parse(stream, cmap);
            return cmap;
        }

        public void AddCodespaceRange(byte[] low, byte[] high)
        {
            if (low.Length == 0 || low.Length != high.Length)
                return;

            m_codespace.Add(new CodeRange { Low = low, High = high });
        }

        public void AddCidRange(byte[] low, byte[] high, int cid)
        {
            m_cidRanges.Add(new CidRange { Length = low.Length, Low = ToCode(low), High = ToCode(high), Cid = cid });
        }

        public void AddUnicode(int code, string unicode)
        {
            m_unicode.Add(code, unicode);
        }

        /// <summary>
        /// Reads the character code that starts at <paramref name="offset"/>: the shortest run of
        /// bytes that falls in a codespace range. Bytes that match no range are taken as a code
        /// of the shortest range's length (one byte without ranges).
        /// </summary>
        public int ReadCode(byte[] bytes, int offset, out int length)
        {
            int shortest = 0;
            for (int n = 1; n <= 4 && offset + n <= bytes.Length; n++)
            {
                foreach (CodeRange range in m_codespace)
                {
                    if (range.Low.Length != n)
                        continue;

                    if (shortest == 0)
                        shortest = n;

                    if (inRange(bytes, offset, range))
                    {
                        length = n;
                        return ToCode(bytes, offset, n);
                    }
                }
            }

            if (shortest == 0)
            {
                shortest = int.MaxValue;
                foreach (CodeRange range in m_codespace)
                    shortest = System.Math.Min(shortest, range.Low.Length);

                if (shortest == int.MaxValue)
                    shortest = 1;
            }

            length = System.Math.Min(shortest, bytes.Length - offset);
            return ToCode(bytes, offset, length);
        }

        /// <summary>
        /// The CID of a code of the given length in bytes, from cidchar and cidrange.
        /// </summary>
        public bool TryGetCid(int code, int length, out int cid)
        {
            // later mappings override earlier ones
            for (int i = m_cidRanges.Count - 1; i >= 0; i--)
            {
                CidRange range = m_cidRanges[i];
                if (range.Length == length && code >= range.Low && code <= range.High)
                {
                    cid = range.Cid + code - range.Low;
                    return true;
                }
            }

            cid = 0;
            return false;
        }

        private static bool inRange(byte[] bytes, int offset, CodeRange range)
        {
            for (int i = 0; i < range.Low.Length; i++)
            {
                byte b = bytes[offset + i];
                if (b < range.Low[i] || b > range.High[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The bytes of a code as a number, big-endian.
        /// </summary>
        internal static int ToCode(byte[] bytes)
        {
            return ToCode(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// The <paramref name="length"/> bytes at <paramref name="offset"/> as a number,
        /// big-endian.
        /// </summary>
        internal static int ToCode(byte[] bytes, int offset, int length)
        {
            int code = 0;
            for (int i = 0; i < length; i++)
                code = (code << 8) | bytes[offset + i];

            return code;
        }
    }
}
