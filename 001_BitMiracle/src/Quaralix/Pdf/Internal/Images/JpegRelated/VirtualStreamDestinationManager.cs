/*
 * Directs libjpeg compressed output into a VirtualStream through a 4096-byte staging buffer that
 * is flushed whenever libjpeg fills it.
 */
using BitMiracle.LibJpeg.Classic;
using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.Pdf.Internal.Images.JpegRelated
{
    internal class VirtualStreamDestinationManager : jpeg_destination_mgr
    {
        private VirtualStream m_stream;
        private byte[] m_buffer;

        public VirtualStreamDestinationManager(VirtualStream stream)
        {
            m_stream = stream;
        }

        public override void init_destination()
        {
            // Any earlier contents are discarded, so each compression run overwrites the stream
            // from the start.
            m_stream.Position = 0;
            m_stream.Length = 0;

            m_buffer = new byte[4096];
            initInternalBuffer(m_buffer, 0);
        }

        public override bool empty_output_buffer()
        {
            m_stream.Write(m_buffer, 0, m_buffer.Length);
            initInternalBuffer(m_buffer, 0);
            // Returning true tells libjpeg the buffer was fully flushed and it can continue
            // without suspending.
            return true;
        }

        public override void term_destination()
        {
            // Only the filled part is written. With 1000 bytes still free, 4096 - 1000 = 3096
            // bytes are written.
            int usedBufferSize = m_buffer.Length - freeInBuffer;
            m_stream.Write(m_buffer, 0, usedBufferSize);
        }
    }
}
