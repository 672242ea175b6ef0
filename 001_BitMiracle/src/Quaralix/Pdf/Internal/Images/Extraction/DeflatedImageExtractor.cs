using BitMiracle.Quaralix.Pdf.Internal.Colors;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Streams;
using BitMiracle.LibTiff.Classic;

namespace BitMiracle.Quaralix.Pdf.Internal.Images.Extraction
{
    /// <summary>
    /// Extractor for images that are stored in Quaralix.Pdf or in .NET internal representation
    /// </summary>
    internal class DeflatedImageExtractor : BaseTiffExtractor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeflatedImageExtractor" /> class.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="imageData">Image data.</param>
        /// <param name="decodeParams">The decode parameter dictionary.</param>
        public DeflatedImageExtractor(ImageImpl image, VirtualStream imageData,
            PdfDictionaryImpl decodeParams)
            : base(image, imageData, decodeParams)
        {
            // A color-key mask maps to an unassociated alpha extra sample, so colour values are
            // not premultiplied.
            if (m_image.MaskColor != null)
            {
                m_tiffTransparencyMode = ExtraSample.UNASSALPHA;
            }
            else if (m_image.MaskImage != null)
            {
                // A separate mask image gives transparency of unspecified kind; with neither mask
                // the base class default is kept.
                m_tiffTransparencyMode = ExtraSample.UNSPECIFIED;
            }
        }

        /// <summary>
        /// Saves the internal image representation as a TIFF.
        /// </summary>
        /// <param name="tif">Tif object.</param>
        /// <param name="doNotCompress">if set to <c>true</c> TIFF data will not be compressed.</param>
        protected override void saveImpl(Tiff tif, bool doNotCompress)
        {
            // One row per strip keeps each strip small and lets scanlines be written one at a
            // time.
            tif.SetField(TiffTag.ROWSPERSTRIP, 1);
            tif.SetField(TiffTag.COMPRESSION, doNotCompress ?
                Compression.NONE :
                Compression.DEFLATE);

            DeflatePhotometric photometric = new DeflatePhotometric(m_image);
            tif.SetField(TiffTag.PHOTOMETRIC, photometric.GetTiffPhotometric());
            // TIFF CMYK here is written with 8 bits per sample, so CMYK data below 8 bits per
            // component is widened before storing; other layouts are copied as they are.
            if (photometric.GetTiffPhotometric() == Photometric.SEPARATED
                && m_image.BitsPerComponent < 8)
            {
                tif.SetField(TiffTag.BITSPERSAMPLE, 8);
                increaseBitDepthAndStore(tif);
            }
            else
            {
                pdfImageStreamToTiffScanlines(tif);
            }
        }
    }

    /// <summary>
    /// Determines the resulting TIFF photometric.
    /// </summary>
    internal class DeflatePhotometric : BasePhotometric
    {
        private int m_componentCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeflatePhotometric" /> class.
        /// </summary>
        /// <param name="image">The image.</param>
        public DeflatePhotometric(ImageImpl image)
            : base(image)
        {
            m_componentCount = image.ComponentCount;
        }

        /// <summary>
        /// Determines the resulting TIFF photometric.
        /// </summary>
        /// <returns>
        /// TIFF photometric.
        /// </returns>
        public override Photometric GetTiffPhotometric()
        {
            // One component gives a grayscale photometric whose polarity depends on the colour
            // space; three map to RGB and four to CMYK.
            if (m_componentCount == 1)
            {
                return getBlackWhitePhotometric(blackIs0());
            }
            else if (m_componentCount == 3)
            {
                return Photometric.RGB;
            }
            else if (m_componentCount == 4)
            {
                return Photometric.SEPARATED;
            }

            // Any other component count falls back to white-is-zero.
            return Photometric.MINISWHITE;
        }

        /// <summary>
        /// DeviceN and Separation values are ink amounts, so zero means no ink (white); every other
        /// single-component space treats zero as black.
        /// </summary>
        private bool blackIs0()
        {
            ColorSpaceImpl colorSpace = ColorSpace;
            if (colorSpace is DeviceNColorSpaceImpl)
            {
                return false;
            }
            else if (colorSpace is SeparationColorSpaceImpl)
            {
                return false;
            }

            return true;
        }
    }
}
