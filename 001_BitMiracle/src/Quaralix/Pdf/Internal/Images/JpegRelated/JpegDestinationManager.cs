/*
 * Drives a libjpeg compressor one row at a time: callers fill Buffer, call StoreScanline for each
 * row, then call Finish.
 */
using BitMiracle.LibJpeg.Classic;

namespace BitMiracle.Quaralix.Pdf.Internal.Images.JpegRelated
{
    internal class JpegDestinationManager : IJpegDestinationManager
    {
        private jpeg_compress_struct m_compressor;
        private byte[][] m_buffer;

        public JpegDestinationManager(jpeg_compress_struct compressor, byte[][] buffer)
        {
            m_buffer = buffer;
            m_compressor = compressor;
            // Compression starts here, so the compressor must be fully configured before this
            // object is created.
            m_compressor.jpeg_start_compress(true);
        }

        public byte[] Buffer
        {
            // Only the first row of the buffer is exposed, matching the single row written per
            // StoreScanline call.
            get { return m_buffer[0]; }
        }

        public void StoreScanline()
        {
            m_compressor.jpeg_write_scanlines(m_buffer, 1);
        }

        public void Finish()
        {
            m_compressor.jpeg_finish_compress();
        }
    }
}
