/*
 * Helpers for whole-stream work: comparing two streams byte by byte, taking a stream's full
 * contents, copying all or part of one stream into another, and writing text as one byte per
 * character with the Latin-1 encoding. ToArray and WriteTo read from position 0 and put the source
 * position back afterwards, even when a read throws.
 */
using System;
using System.IO;
using System.Text;

namespace BitMiracle.Quaralix.Streams
{
    internal static class StreamUtils
    {
        public static bool StreamsAreEqual(Stream left, Stream right)
        {
            // Both streams are compared from their start, must be seekable, and are left wherever
            // the comparison stops.
            left.Position = 0;
            right.Position = 0;

            const int bufferLength = 16 * 1024;
            byte[] leftBuffer = new byte[bufferLength];
            byte[] rightBuffer = new byte[bufferLength];

            while (true)
            {
                long leftPosition = left.Position;
                long rightPosition = right.Position;

                int leftLength = left.Read(leftBuffer, 0, bufferLength);
                int rightLength = right.Read(rightBuffer, 0, bufferLength);

                int min = Math.Min(leftLength, rightLength);
                // A zero-length read from either side ends the loop; the streams are equal only if
                // both ended together.
                if (min == 0)
                    return leftLength == rightLength;

                for (int i = 0; i < min; ++i)
                {
                    if (leftBuffer[i] != rightBuffer[i])
                        return false;
                }

                // Both streams are moved to just past the compared bytes, so when one read
                // returned more, say 10 bytes against 6, the extra 4 are read again next round and
                // the two stay aligned.
                left.Position = leftPosition + min;
                right.Position = rightPosition + min;
            }
        }

        public static byte[] ToArray(this Stream stream)
        {
            MemoryStream memoryStream = stream as MemoryStream;
            // A MemoryStream hands back its whole content directly, whatever its position.
            if (memoryStream != null)
                return memoryStream.ToArray();

            long oldPosition = stream.Position;

            try
            {
                byte[] buffer = new byte[stream.Length];
                stream.Position = 0;
                stream.ReadFully(buffer);
                return buffer;
            }
            finally
            {
                stream.Position = oldPosition;
            }
        }

        /// <summary>
        /// Reads from the current position until the buffer is full or the stream ends; Read may
        /// give fewer bytes than asked at a time. What the stream does not fill keeps its values.
        /// </summary>
        public static void ReadFully(this Stream stream, byte[] buffer)
        {
            int total = 0;
            while (total < buffer.Length)
            {
                int read = stream.Read(buffer, total, buffer.Length - total);
                if (read <= 0)
                    break;

                total += read;
            }
        }

        public static void WriteAscii(this Stream stream, string value)
        {
            // Latin-1 writes one byte per character, so characters up to 0xFF keep their code as
            // the byte value.
            byte[] buffer = Latin1.GetBytes(value);
            stream.Write(buffer, 0, buffer.Length);
        }

        public static void WriteChars(Stream stream, char[] chars)
        {
            byte[] buffer = Latin1.GetBytes(chars);
            stream.Write(buffer, 0, buffer.Length);
        }

        public static void WriteTo(byte[] buffer, Stream stream, Stream dest)
        {
            MemoryStream memoryStream = stream as MemoryStream;
            if (memoryStream != null)
            {
                // MemoryStream.WriteTo writes the whole content regardless of position, matching
                // the copy-from-start path below.
                memoryStream.WriteTo(dest);
                return;
            }

            long oldPosition = stream.Position;

            try
            {
                stream.Position = 0;

                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    dest.Write(buffer, 0, read);
            }
            finally
            {
                stream.Position = oldPosition;
            }
        }

        public static void CopyBytes(byte[] buffer, Stream stream, Stream dest, int count)
        {
            int read;
            int total = 0;
            // Copies from the current position until count bytes are written or the stream ends;
            // with count 10000 and a 4096-byte buffer the reads ask for 4096, 4096, then 1808.
            int min = Math.Min(count, buffer.Length);
            while ((read = stream.Read(buffer, 0, min)) > 0)
            {
                dest.Write(buffer, 0, read);
                total += read;

                if (total == count)
                    return;

                min = Math.Min(count - total, buffer.Length);
            }
        }

        private static readonly Encoding Latin1 = Encoding.GetEncoding("Latin1");
    }
}
