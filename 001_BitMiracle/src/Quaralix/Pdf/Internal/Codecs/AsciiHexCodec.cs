using System;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Core;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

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
                if (PdfParserImpl.IsWhitespace((byte)c))
                    continue;

                int digit = PdfStringImpl.HexValue((byte)c);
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
    }
}
