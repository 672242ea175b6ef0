/*
 * Feeds scanlines to a libjpeg compressor one row at a time. Compression starts as soon as the
 * object is built, so callers fill Buffer, which is row 0 of the one-row array passed in, call
 * StoreScanline after each row, and call Finish once after the last row.
 */
using BitMiracle.Quaralix.Pdf.Internal.Images.JpegRelated;

namespace BitMiracle.Quaralix.Pdf.Internal.Images.Jpeg
{
    internal class JpegDestinationManager : IJpegDestinationManager
    {
        private readonly BitMiracle.LibJpeg.Classic.jpeg_compress_struct m_compressor;
        private readonly byte[][] m_buffer;

        public JpegDestinationManager(BitMiracle.LibJpeg.Classic.jpeg_compress_struct compressor, byte[][] buffer)
        {
            m_buffer = buffer;
            m_compressor = compressor;
            m_compressor.jpeg_start_compress(true);
        }

        public byte[] Buffer
        {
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
