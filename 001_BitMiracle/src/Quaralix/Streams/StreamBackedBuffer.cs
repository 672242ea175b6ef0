using System;
using System.IO;

namespace BitMiracle.Quaralix.Streams
{
    /// <summary>
    /// Random-access byte reader over a seekable stream that caches one 4096-byte window. It moves
    /// the stream's Position, and the length is captured once at construction.
    /// </summary>
    internal class StreamBackedBuffer
    {
        private const int BufferSize = 4096;
        private Stream m_stream;
        private byte[] m_buffer = new byte[BufferSize];
        private long m_streamLength;
        private long m_bufferStart;
        private int m_bufferLength;

        public StreamBackedBuffer(Stream stream, long offset)
        {
            m_stream = stream;

            m_streamLength = m_stream.Length;
            if (offset < m_streamLength)
                fillBuffer(offset);
        }

        public Stream Stream { get { return m_stream; } }

        public byte this[long index]
        {
            get
            {
                long actualIndex = index - m_bufferStart;
                if (actualIndex >= m_bufferLength || actualIndex < 0)
                {
                    // Reloads the window starting at the requested index, so ascending reads hit
                    // the cache. An index outside the stream throws ArgumentOutOfRangeException.
                    actualIndex = 0;
                    fillBuffer(index);
                }

                return m_buffer[actualIndex];
            }
        }

        /// <summary>
        /// Gets an array of bytes starting at the <paramref name="offset"/> of the specified <paramref name="length"/>.
        /// </summary>
        public byte[] getBytes(long offset, int length)
        {
            byte[] value = new byte[length];
            long startOffset = offset - m_bufferStart;

            // All of the requested bytes are in the currently loaded buffer;
            // we can just copy them from the buffer
            if (startOffset >= 0 && startOffset + length < m_bufferLength)
            {
                Buffer.BlockCopy(m_buffer, (int)startOffset, value, 0, length);
            }
            else // the requested bytes are not in the currently loaded buffer. Go to the file
            {
                m_stream.Position = offset;
                m_stream.Read(value, 0, value.Length);
            }

            return value;
        }

        private void fillBuffer(long startIndex)
        {
            if (startIndex < 0 || startIndex >= m_streamLength)
                throw new ArgumentOutOfRangeException("startIndex");

            m_stream.Position = startIndex;
            m_bufferStart = startIndex;
            // Near the end of the stream the window is shorter than 4096 bytes.
            m_bufferLength = (int)Math.Min(BufferSize, m_streamLength - startIndex);
            m_stream.Read(m_buffer, 0, m_bufferLength);
        }
    }
}
