using System;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Core;

namespace BitMiracle.Quaralix.Pdf.Internal.Codecs
{
    /// <summary>
    /// Decodes data of the ASCII85Decode filter (PDF32000:2008 s7.4.3): groups of five
    /// characters '!' to 'u' for four bytes, 'z' for four zero bytes, white space ignored,
    /// "~&gt;" as the end of data.
    /// </summary>
    internal static partial class Ascii85Codec
    {
        /// <summary>
        /// Decodes the whole of <paramref name="src"/>, from its start, into
        /// <paramref name="dest"/>.
        /// </summary>
        /// <remarks>A final partial group of n characters gives n - 1 bytes. A leading "&lt;~"
        /// is skipped. Decoding stops at the end marker, at the end of the data or at an invalid
        /// character.</remarks>
        public static void Decode(Stream src, Stream dest)
        {
            if (src == null)
                throw new ArgumentNullException("src");

            if (dest == null)
                throw new ArgumentNullException("dest");

            if (src.CanSeek)
                src.Seek(0, SeekOrigin.Begin);

            byte[] group = new byte[4];
            uint value = 0;
            int count = 0;
            bool atStart = true;
            int c;
            while ((c = src.ReadByte()) >= 0)
            {
                if (PdfParserImpl.IsWhitespace((byte)c))
                    continue;

                if (atStart && c == '<')
                {
                    atStart = false;
                    if (src.ReadByte() == '~')
                        continue;

                    break;
                }

                atStart = false;
                if (c == '~')
                    break;

                if (c == 'z' && count == 0)
                {
                    dest.Write(new byte[4], 0, 4);
                    continue;
                }

                if (c < '!' || c > 'u')
                    break;

                value = unchecked(value * 85 + (uint)(c - '!'));
                count++;
                if (count == 5)
                {
                    writeGroup(dest, group, value, 4);
                    value = 0;
                    count = 0;
                }
            }

            if (count > 1)
            {
                // The missing characters count as 'u' (84), which rounds the partial group up so
                // that its leading bytes come out exact.
                for (int i = count; i < 5; i++)
                    value = unchecked(value * 85 + 84);

                writeGroup(dest, group, value, count - 1);
            }
        }

        private static void writeGroup(Stream dest, byte[] group, uint value, int byteCount)
        {
            group[0] = (byte)(value >> 24);
            group[1] = (byte)(value >> 16);
            group[2] = (byte)(value >> 8);
            group[3] = (byte)value;
            dest.Write(group, 0, byteCount);
        }
    }
}
