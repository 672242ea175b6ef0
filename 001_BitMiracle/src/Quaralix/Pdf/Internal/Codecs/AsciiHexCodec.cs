using System;
using System.IO;

namespace BitMiracle.Quaralix.Pdf.Internal.Codecs
{
    /// <summary>
    /// Decodes data of the ASCIIHexDecode filter (PDF32000:2008 s7.4.2): pairs of hexadecimal
    /// digits, white space ignored, '&gt;' as the end of data.
    /// </summary>
    internal static partial class AsciiHexCodec
    {
        private const int EOD = '>';

        /// <summary>
        /// Decodes the whole of <paramref name="src"/>, from its start, into
        /// <paramref name="dest"/>.
        /// </summary>
        /// <remarks>An odd final digit is taken as if followed by 0. Decoding stops at the end
        /// marker, at the end of the data or at a character that is neither a digit nor white
        /// space.</remarks>
        public static void Decode(Stream src, Stream dest)
        {
            if (src == null)
                throw new ArgumentNullException("src");

            if (dest == null)
                throw new ArgumentNullException("dest");

            if (src.CanSeek)
                src.Seek(0, SeekOrigin.Begin);

            int high = -1;
            int c;
            while ((c = src.ReadByte()) >= 0 && c != EOD)
            {
                if (isWhiteSpace(c))
                    continue;

                int digit = hexValue(c);
                if (digit < 0)
                    break;

                if (high < 0)
                {
                    high = digit;
                }
                else
                {
                    dest.WriteByte((byte)((high << 4) | digit));
                    high = -1;
                }
            }

            if (high >= 0)
                dest.WriteByte((byte)(high << 4));
        }

        private static int hexValue(int c)
        {
            if (c >= '0' && c <= '9')
                return c - '0';

            if (c >= 'a' && c <= 'f')
                return c - 'a' + 10;

            if (c >= 'A' && c <= 'F')
                return c - 'A' + 10;

            return -1;
        }

        private static bool isWhiteSpace(int c)
        {
            return c == ' ' || c == '\n' || c == '\r' || c == '\t' || c == '\f' || c == 0;
        }
    }
}
