using System;
using System.IO;
using System.IO.Compression;

namespace BitMiracle.Quaralix.Pdf.Internal.Codecs
{
    /// <summary>
    /// Compresses and decompresses data in the zlib format (RFC 1950) used by FlateDecode:
    /// a 2-byte header, deflate data (RFC 1951) and a big-endian Adler-32 checksum of the
    /// uncompressed bytes.
    /// </summary>
    internal static partial class FlateCodec
    {
        private const int BufferSize = 16 * 1024;

        /// <summary>
        /// Compresses the whole of <paramref name="src"/>, from its start, into
        /// <paramref name="dest"/>.
        /// </summary>
        public static void Encode(Stream src, Stream dest)
        {
            if (src == null)
                throw new ArgumentNullException("src");

            if (dest == null)
                throw new ArgumentNullException("dest");

            if (src.CanSeek)
                src.Seek(0, SeekOrigin.Begin);

            // 0x78 0x9C: deflate with a 32K window and the default compression level; the check
            // bits make the 16-bit header a multiple of 31.
            dest.WriteByte(0x78);
            dest.WriteByte(0x9C);

            uint adler = 1;
            byte[] buffer = new byte[BufferSize];
            using (DeflateStream deflate = new DeflateStream(dest, CompressionLevel.Optimal, true))
            {
                int read;
                while ((read = src.Read(buffer, 0, buffer.Length)) > 0)
                {
                    adler = updateAdler32(adler, buffer, 0, read);
                    deflate.Write(buffer, 0, read);
                }
            }

            dest.WriteByte((byte)(adler >> 24));
            dest.WriteByte((byte)(adler >> 16));
            dest.WriteByte((byte)(adler >> 8));
            dest.WriteByte((byte)adler);
        }

        /// <summary>
        /// Decompresses the whole of <paramref name="src"/>, from its start, into
        /// <paramref name="dest"/>.
        /// </summary>
        /// <remarks>
        /// The Adler-32 checksum is not verified, so a missing or wrong checksum is accepted.
        /// Data that is truncated or damaged keeps everything decoded before the damage. Data
        /// without a zlib header is taken as raw deflate data.
        /// </remarks>
        public static void Decode(Stream src, Stream dest)
        {
            if (src == null)
                throw new ArgumentNullException("src");

            if (dest == null)
                throw new ArgumentNullException("dest");

            if (src.CanSeek)
                src.Seek(0, SeekOrigin.Begin);

            int cmf = src.ReadByte();
            int flg = src.ReadByte();
            if (cmf < 0 || flg < 0)
                return;

            if (isZlibHeader(cmf, flg))
            {
                // A preset dictionary id follows the header when FDICT is set; PDF never uses
                // one, so it is skipped.
                if ((flg & 0x20) != 0)
                {
                    for (int i = 0; i < 4; i++)
                        src.ReadByte();
                }
            }
            else if (src.CanSeek)
            {
                src.Seek(0, SeekOrigin.Begin);
            }
            else
            {
                throw new InvalidDataException("The data has no zlib header.");
            }

            inflate(src, dest);
        }

        private static bool isZlibHeader(int cmf, int flg)
        {
            return (cmf & 0x0F) == 8 && (cmf >> 4) <= 7 && ((cmf << 8) | flg) % 31 == 0;
        }

        private static void inflate(Stream src, Stream dest)
        {
            // Small reads keep the loss small when the deflate data turns out to be damaged:
            // whatever was returned before the failure is already in dest.
            byte[] buffer = new byte[4096];
            using (DeflateStream deflate = new DeflateStream(src, CompressionMode.Decompress, true))
            {
                try
                {
                    int read;
                    while ((read = deflate.Read(buffer, 0, buffer.Length)) > 0)
                        dest.Write(buffer, 0, read);
                }
                catch (InvalidDataException)
                {
                    // damaged or truncated data: keep what was decoded
                }
                catch (IOException)
                {
                    // damaged or truncated data: keep what was decoded
                }
            }
        }

        private static uint updateAdler32(uint adler, byte[] buffer, int offset, int count)
        {
            const uint Base = 65521;
            // 5552 is the largest count for which the sums cannot overflow 32 bits before the
            // modulo is taken.
            const int MaxBlock = 5552;

            uint a = adler & 0xFFFF;
            uint b = adler >> 16;
            while (count > 0)
            {
                int n = Math.Min(count, MaxBlock);
                count -= n;
                for (int i = 0; i < n; i++)
                {
                    a += buffer[offset++];
                    b += a;
                }

                a %= Base;
                b %= Base;
            }

            return (b << 16) | a;
        }
    }
}
