/*
 * Converts byte strings into CID strings for a predefined CMap chosen by name. "90ms-RKSJ-H" and
 * "GBK-EUC-H" decode through the Shift JIS and GB2312 text encodings. Every other name falls back
 * to reading the bytes as 16-bit codes, high byte first. The copy constructor keeps the name and
 * clones any encoding.
 */
using System;
using System.Text;

namespace BitMiracle.Quaralix.Pdf.Internal.Encodings
{
    internal class PredefinedCMapEncoder
    {
        private string m_name;
        private Encoding m_encoding;

        public PredefinedCMapEncoder(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            m_name = name;

            if (m_name == "90ms-RKSJ-H")
            {
                m_encoding = Encoding.GetEncoding("shift_jis");
                return;
            }

            if (m_name == "GBK-EUC-H")
                m_encoding = Encoding.GetEncoding("gb2312");
        }

        public PredefinedCMapEncoder(PredefinedCMapEncoder encoder)
        {
            m_name = encoder.m_name;
            if (encoder.m_encoding != null)
                m_encoding = (Encoding)encoder.m_encoding.Clone();
        }

        public string GetCIDs(byte[] bytes)
        {
            if (m_encoding != null)
                return m_encoding.GetString(bytes, 0, bytes.Length);

            StringBuilder sb = new StringBuilder(bytes.Length / 2 + 1);
            // Fallback path: each pair of bytes becomes one char with the first byte as the high
            // byte, and an odd trailing byte stands alone, so {0x12, 0x34, 0x56} gives U+1234 then
            // U+0056.
            for (int i = 0; i < bytes.Length; i++)
            {
                ushort buf = bytes[i];
                if (i + 1 < bytes.Length)
                {
                    buf <<= 8;
                    buf += bytes[i + 1];
                    ++i;
                }
                sb.Append((char)buf);
            }

            return sb.ToString();
        }
    }
}
