using System;

using BitMiracle.Quaralix.Pdf.Internal.Colors;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Streams;
using BitMiracle.LibTiff.Classic;

namespace BitMiracle.Quaralix.Pdf.Internal.Images.Extraction
{
    /// <summary>
    /// The base of the extractors that write the samples of a PDF image (its general filters
    /// undone) as a TIFF image.
    /// </summary>
    internal abstract partial class BaseTiffExtractor
    {
        protected readonly ImageImpl m_image;
        protected readonly VirtualStream m_imageData;
        protected readonly PdfDictionaryImpl m_decodeParams;

        /// <summary>
        /// The kind of transparency of the image, for an alpha sample.
        /// </summary>
        protected ExtraSample m_tiffTransparencyMode = ExtraSample.UNSPECIFIED;

        protected BaseTiffExtractor(ImageImpl image, VirtualStream imageData, PdfDictionaryImpl decodeParams)
        {
            if (image == null)
                throw new ArgumentNullException("image");

            if (imageData == null)
                throw new ArgumentNullException("imageData");

            m_image = image;
            m_imageData = imageData;
            m_decodeParams = decodeParams;
        }

        /// <summary>
        /// The extractor for the image: paletted images with an RGB or grey palette keep their
        /// palette, those with a CMYK palette become CMYK; other images keep their samples.
        /// </summary>
        public static BaseTiffExtractor Create(ImageImpl image, VirtualStream samples, Filter filter)
        {
            IndexedColorSpaceImpl indexed = image.GetColorSpace() as IndexedColorSpaceImpl;
            if (indexed == null)
                return new DeflatedImageExtractor(image, samples, image.DecodeParams);

            if (indexed.BaseColorSpace.ComponentCount == 4)
                return new PalettedCmykExtractor(image, samples, filter, image.DecodeParams);

            return new PalettedImageExtractor(image, samples, filter, image.DecodeParams);
        }

        /// <summary>
        /// Writes the image as the current directory of the TIFF.
        /// </summary>
        public void Save(Tiff tif, bool doNotCompress)
        {
            tif.SetField(TiffTag.IMAGEWIDTH, m_image.Width);
            tif.SetField(TiffTag.IMAGELENGTH, m_image.Height);
            tif.SetField(TiffTag.BITSPERSAMPLE, m_image.BitsPerComponent);
            tif.SetField(TiffTag.SAMPLESPERPIXEL, m_image.GetColorSpace() is IndexedColorSpaceImpl ? 1 : m_image.ComponentCount);
            tif.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
            tif.SetField(TiffTag.ORIENTATION, Orientation.TOPLEFT);

            m_imageData.Position = 0;
            saveImpl(tif, doNotCompress);
        }

        protected abstract void saveImpl(Tiff tif, bool doNotCompress);

        protected int RowLength
        {
            get { return (m_image.Width * m_image.ComponentCount * m_image.BitsPerComponent + 7) / 8; }
        }

        /// <summary>
        /// Writes the rows of samples as they are, one scanline per row.
        /// </summary>
        protected void pdfImageStreamToTiffScanlines(Tiff tif)
        {
            byte[] row = new byte[RowLength];
            for (int y = 0; y < m_image.Height; y++)
            {
                Array.Clear(row, 0, row.Length);
                m_imageData.Read(row, 0, row.Length);
                if (!tif.WriteScanline(row, y))
                    throw new PdfException("Failed to write TIFF scanline.");
            }
        }

        /// <summary>
        /// Writes the rows with each sample widened to 8 bits (the largest value becomes 255).
        /// </summary>
        protected void increaseBitDepthAndStore(Tiff tif)
        {
            int bpc = m_image.BitsPerComponent;
            int samplesPerRow = m_image.Width * m_image.ComponentCount;
            int maxValue = (1 << bpc) - 1;
            byte[] row = new byte[RowLength];
            byte[] wide = new byte[samplesPerRow];
            for (int y = 0; y < m_image.Height; y++)
            {
                Array.Clear(row, 0, row.Length);
                m_imageData.Read(row, 0, row.Length);
                for (int i = 0; i < samplesPerRow; i++)
                    wide[i] = (byte)(ImageImpl.ReadSample(row, i * bpc, bpc) * 255 / maxValue);

                if (!tif.WriteScanline(wide, y))
                    throw new PdfException("Failed to write TIFF scanline.");
            }
        }
    }

    /// <summary>
    /// Determines the TIFF photometric of an image's samples.
    /// </summary>
    internal abstract partial class BasePhotometric
    {
        private readonly ImageImpl m_image;

        protected BasePhotometric(ImageImpl image)
        {
            m_image = image;
        }

        protected ColorSpaceImpl ColorSpace
        {
            get { return m_image.GetColorSpace(); }
        }

        public abstract Photometric GetTiffPhotometric();

        /// <summary>
        /// MINISBLACK when a sample of 0 is black, MINISWHITE otherwise; an inverting decode
        /// array turns it round.
        /// </summary>
        protected Photometric getBlackWhitePhotometric(bool blackIs0)
        {
            double[] decode = m_image.Decode;
            bool inverted = decode.Length >= 2 && decode[0] > decode[1];
            return blackIs0 != inverted ? Photometric.MINISBLACK : Photometric.MINISWHITE;
        }
    }
}
