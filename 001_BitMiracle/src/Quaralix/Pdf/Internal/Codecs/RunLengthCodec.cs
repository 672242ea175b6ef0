using System;
using System.IO;

namespace BitMiracle.Quaralix.Pdf.Internal.Codecs
{
    /// <summary>
    /// Takes a source stream, which is RunLength encoded,
    /// and stores its decoded bytes in the destination stream.
    /// Used for decoding PDF streams encoded with RunLength,
    /// defined in PDF32000:2008 s7.4.5.
    /// </summary>
    internal static class RunLengthCodec
    {
        /// <summary>
        /// Code 128 ends the data; 0 to 127 copy the next b + 1 bytes, and 129 to 255 repeat the
        /// next byte 257 - b times.
        /// </summary>
        private const byte EOD = 128;

        /// <summary>
        /// Decodes the specified src.
        /// </summary>
        public static void Decode(Stream src, Stream dest)
        {
            if (src == null)
                throw new ArgumentNullException("src");

            // Decoding always starts from the beginning of src, whatever its current position, so
            // src must be seekable.
            src.Seek(0, SeekOrigin.Begin);
            if (src.Length == 0)
                return;

            int b = src.ReadByte();
            while (b != EOD)
            {
                if (b >= 0 && b <= 127)
                {
                    // A literal run is always 1 to 128 bytes long, for example length byte 4
                    // copies the next 5 bytes.
                    var buffer = new byte[b + 1];
                    int floor = src.Read(buffer, 0, b + 1);
                    // Only the bytes actually read are written, so truncated input still yields
                    // its partial data before decoding stops.
                    dest.Write(buffer, 0, floor);

                    if (floor != b + 1)
                        return; // corrupted.
                }
                else if (b >= 129 && b <= 255)
                {
                    // Run of "257 - b" bytes.
                    int v = src.ReadByte();
                    if (v < 0)
                        return; // corrupted.

                    // The repeat count is 257 - b, from 128 for b = 129 down to 2 for b = 255.
                    var buffer = new byte[257 - b];
                    for (int i = 0; i < buffer.Length; i++)
                        buffer[i] = (byte) v;

                    dest.Write(buffer, 0, buffer.Length);
                }

                // Next byte.
                b = src.ReadByte();
                // Running out of input without an end code stops decoding quietly, keeping what
                // was already written to dest.
                if (b < 0)
                    return; // corrupted.
            }
        }
    }
}
