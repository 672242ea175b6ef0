// Stand-in for the TIFF library's old-style JPEG codec handle (namespace
// BitMiracle.LibTiff.Classic.Internal), which Tiff.m_currentCodec gives for an old-style JPEG
// directory: only the switch to decoded RGB output. While it is on, the Tiff's StripSize and
// ReadEncodedStrip give 8-bit RGB rows that libtiff decodes through TIFFReadRGBAStrip.
namespace BitMiracle.LibTiff.Classic.Internal
{
    public class OJpegCodec
    {
        private Tiff m_tif;

        internal OJpegCodec(Tiff tif)
        {
            m_tif = tif;
        }

        public void ForceProcessedRgbOutput(bool force)
        {
            m_tif.m_rgbStripOutput = force;
        }
    }
}
