// Stand-in for the JPEG library's jpeg_destination_mgr (namespace BitMiracle.LibJpeg.Classic): the
// base of a destination of compressed data. The stand-in's compressor fills the buffer that the
// destination hands over with initInternalBuffer and calls empty_output_buffer whenever it is
// full.
using System;

namespace BitMiracle.LibJpeg.Classic
{
    public abstract partial class jpeg_destination_mgr
    {
        private byte[] m_buffer;
        private int m_position;
        private int m_freeInBuffer;

        /// <summary>
        /// Called before the first byte is written; must call <see cref="initInternalBuffer"/>.
        /// </summary>
        public abstract void init_destination();

        /// <summary>
        /// Called when the whole buffer is full: writes it out and hands over an empty buffer
        /// with <see cref="initInternalBuffer"/>. Returning false (suspending) is not supported.
        /// </summary>
        public abstract bool empty_output_buffer();

        /// <summary>
        /// Called after the last byte: writes out the used part of the buffer.
        /// </summary>
        public abstract void term_destination();

        /// <summary>
        /// The number of bytes of the buffer still unused.
        /// </summary>
        protected int freeInBuffer
        {
            get { return m_freeInBuffer; }
        }

        /// <summary>
        /// Hands over the buffer to fill, from <paramref name="offset"/> to its end.
        /// </summary>
        protected void initInternalBuffer(byte[] buffer, int offset)
        {
            m_buffer = buffer;
            m_position = offset;
            m_freeInBuffer = buffer.Length - offset;
        }

        /// <summary>
        /// Puts <paramref name="count"/> bytes of <paramref name="data"/> into the buffer; false
        /// if the destination suspended.
        /// </summary>
        internal bool Emit(byte[] data, int count)
        {
            int done = 0;
            while (done < count)
            {
                if (m_freeInBuffer == 0 && !empty_output_buffer())
                    return false;

                int n = Math.Min(m_freeInBuffer, count - done);
                Buffer.BlockCopy(data, done, m_buffer, m_position, n);
                m_position += n;
                m_freeInBuffer -= n;
                done += n;
            }

            return true;
        }
    }
}
