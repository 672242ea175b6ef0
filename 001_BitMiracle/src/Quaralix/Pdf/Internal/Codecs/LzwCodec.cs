using System;
using System.IO;

namespace BitMiracle.Quaralix.Pdf.Internal.Codecs
{
    /// <summary>
    /// Decodes data compressed with the LZW method of the LZWDecode filter (PDF32000:2008
    /// s7.4.4): variable-length codes of 9 to 12 bits, most significant bit first, with 256 as
    /// the clear-table code and 257 as the end of data.
    /// </summary>
    internal static partial class LzwCodec
    {
        private const int ClearTable = 256;
        private const int EndOfData = 257;
        private const int FirstFreeCode = 258;
        private const int MaxCodes = 4096;

        /// <summary>
        /// Decodes the whole of <paramref name="src"/>, from its start, into
        /// <paramref name="dest"/>.
        /// </summary>
        /// <param name="src">The encoded data.</param>
        /// <param name="dest">The stream that receives the decoded bytes.</param>
        /// <param name="earlyChange">The EarlyChange parameter: 1 (the default) switches to the
        /// next code length one code early, 0 postpones it as long as possible.</param>
        /// <remarks>Decoding stops quietly at the end of the data or at an invalid code, keeping
        /// what was decoded before it.</remarks>
        public static void Decode(Stream src, Stream dest, int earlyChange)
        {
            if (src == null)
                throw new ArgumentNullException("src");

            if (dest == null)
                throw new ArgumentNullException("dest");

            if (src.CanSeek)
                src.Seek(0, SeekOrigin.Begin);

            int[] prefix = new int[MaxCodes];
            byte[] suffix = new byte[MaxCodes];
            byte[] first = new byte[MaxCodes];
            int[] length = new int[MaxCodes];
            for (int i = 0; i < 256; i++)
            {
                prefix[i] = -1;
                suffix[i] = (byte)i;
                first[i] = (byte)i;
                length[i] = 1;
            }

            byte[] entry = new byte[MaxCodes];
            int next = FirstFreeCode;
            int codeLength = 9;
            int previous = -1;

            int bitBuffer = 0;
            int bitCount = 0;
            for (;;)
            {
                while (bitCount < codeLength)
                {
                    int b = src.ReadByte();
                    if (b < 0)
                        return;

                    bitBuffer = (bitBuffer << 8) | b;
                    bitCount += 8;
                }

                bitCount -= codeLength;
                int code = (bitBuffer >> bitCount) & ((1 << codeLength) - 1);
                bitBuffer &= (1 << bitCount) - 1;

                if (code == ClearTable)
                {
                    next = FirstFreeCode;
                    codeLength = 9;
                    previous = -1;
                    continue;
                }

                if (code == EndOfData)
                    return;

                if (previous == -1)
                {
                    // Right after a clear only single-byte codes are possible.
                    if (code > 255)
                        return;

                    dest.WriteByte((byte)code);
                    previous = code;
                    continue;
                }

                byte firstByte;
                if (code < next)
                {
                    writeEntry(dest, code, prefix, suffix, length, entry);
                    firstByte = first[code];
                }
                else if (code == next)
                {
                    // The code being defined right now: the previous string plus its own first
                    // byte.
                    firstByte = first[previous];
                    writeEntry(dest, previous, prefix, suffix, length, entry);
                    dest.WriteByte(firstByte);
                }
                else
                {
                    return;
                }

                if (next < MaxCodes)
                {
                    prefix[next] = previous;
                    suffix[next] = firstByte;
                    first[next] = first[previous];
                    length[next] = length[previous] + 1;
                    next++;
                }

                previous = code;

                int limit = next + earlyChange;
                if (limit >= 2048)
                    codeLength = 12;
                else if (limit >= 1024)
                    codeLength = 11;
                else if (limit >= 512)
                    codeLength = 10;
            }
        }

        private static void writeEntry(Stream dest, int code, int[] prefix, byte[] suffix, int[] length, byte[] entry)
        {
            int len = length[code];
            for (int i = len - 1; i >= 0; i--)
            {
                entry[i] = suffix[code];
                code = prefix[code];
            }

            dest.Write(entry, 0, len);
        }
    }
}
