using BitMiracle.Quaralix.Pdf.Internal.Colors;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Streams;
using BitMiracle.LibTiff.Classic;

namespace BitMiracle.Quaralix.Pdf.Internal.Images.Extraction
{
    /// <summary>
    /// Extractor for paletted images that are based on CMYK palette
    /// </summary>
    internal class PalettedCmykExtractor : BaseTiffExtractor
    {
        private byte[] m_colorMap;
        private bool m_ccittFax;

        /// <summary>
        /// Initializes a new instance of the <see cref="PalettedCmykExtractor" /> class.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="imageData">The image data.</param>
        /// <param name="filter">Filter that was used to encode the images.</param>
        /// <param name="decodeParams">The decode parameter dictionary.</param>
        public PalettedCmykExtractor(ImageImpl image, VirtualStream imageData,
            Filter filter, PdfDictionaryImpl decodeParams)
            : base(image, imageData, decodeParams)
        {
            // CCITT data is stored as a single strip covering the whole image rather than one
            // strip per row.
            m_ccittFax = filter == Filter.CCITTFaxDecode;

            preparePalette();
        }

        /// <summary>
        /// Saves the internal image representation as a TIFF.
        /// </summary>
        /// <param name="tif">Tif object.</param>
        /// <param name="doNotCompress">if set to <c>true</c> TIFF data will not be compressed.</param>
        protected override void saveImpl(Tiff tif, bool doNotCompress)
        {
            tif.SetField(TiffTag.ROWSPERSTRIP, m_ccittFax ? m_image.Height : 1);
            // Each output pixel holds four samples, one for each CMYK channel taken from the
            // palette.
            tif.SetField(TiffTag.SAMPLESPERPIXEL, 4);
            tif.SetField(TiffTag.BITSPERSAMPLE, 8);
            if (doNotCompress)
            {
                tif.SetField(TiffTag.COMPRESSION, Compression.NONE);
            }
            else
            {
                tif.SetField(TiffTag.COMPRESSION, Compression.DEFLATE);
            }

            tif.SetField(TiffTag.PHOTOMETRIC, Photometric.SEPARATED);

            applyPaletteAndSave(tif);
        }

        private void preparePalette()
        {
            // The image colour space must be Indexed; any other type makes this cast throw.
            IndexedColorSpaceImpl iccs = (IndexedColorSpaceImpl)m_image.GetColorSpace();
            m_colorMap = iccs.Bytes;
        }

        private void applyPaletteAndSave(Tiff tif)
        {
            // Despite the name this is the bit count of one whole row, e.g. 1 bit by 1 component
            // by 10 pixels is 10 bits, which rounds up to 2 bytes.
            int bitsPerBaseColorSpacePixel = m_image.BitsPerComponent * m_image.ComponentCount * m_image.Width;
            int pixelBytes = bitsPerBaseColorSpacePixel / 8;
            if (bitsPerBaseColorSpacePixel % 8 != 0)
            {
                // consider that pixel is aligned to a byte boundary
                ++pixelBytes;
            }

            byte[] indexedScanline = new byte[pixelBytes];
            // Each palette index expands to four CMYK bytes, so the output row is four bytes
            // per pixel.
            byte[] cmykScanline = new byte[m_image.Width * 4];

            for (int i = 0; i < m_image.Height; ++i)
            {
                // The return value of Read is not checked; on a short read the remaining bytes
                // keep the previous row's values.
                m_imageData.Read(indexedScanline, 0, pixelBytes);

                int index = 0;
                int position = 0;

                // Palette indices are packed most significant bit first, BitsPerComponent bits
                // each.
                for (; index < m_image.Width; ++index)
                {
                    // Palette entries are four bytes long, so index 2 starts at byte 8.
                    int paletteIndex = ImageImpl.ReadSample(indexedScanline, index * m_image.BitsPerComponent, m_image.BitsPerComponent) * 4;

                    // An index past the end of the palette becomes all-zero CMYK, which is white,
                    // instead of reading out of range.
                    if (paletteIndex + 3 < m_colorMap.Length)
                    {
                        cmykScanline[position++] = m_colorMap[paletteIndex++];
                        cmykScanline[position++] = m_colorMap[paletteIndex++];
                        cmykScanline[position++] = m_colorMap[paletteIndex++];
                        cmykScanline[position++] = m_colorMap[paletteIndex];
                    }
                    else
                    {
                        cmykScanline[position++] = 0;
                        cmykScanline[position++] = 0;
                        cmykScanline[position++] = 0;
                        cmykScanline[position++] = 0;
                    }
                }

                tif.WriteScanline(cmykScanline, i);
            }
        }
    }
}
