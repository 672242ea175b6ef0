/*
 * Converts an indexed-color image into a TIFF with PALETTE photometric. The constructor records
 * whether the source used CCITT fax encoding and builds the red, green and blue colormap tables
 * from the indexed color space. saveImpl then sets strip size, compression, photometric and
 * colormap before copying the stored scanlines unchanged through pdfImageStreamToTiffScanlines.
 */
using System;

using BitMiracle.Quaralix.Pdf.Internal.Colors;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Streams;
using BitMiracle.LibTiff.Classic;

namespace BitMiracle.Quaralix.Pdf.Internal.Images.Extraction
{
    /// <summary>
    /// Extractor for paletted images
    /// </summary>
    internal class PalettedImageExtractor : BaseTiffExtractor
    {
        /// <summary>
        /// Each table has one 16-bit entry per possible index, 2 to the power BitsPerComponent;
        /// with a one-component base color space all three fields share one array.
        /// </summary>
        private ushort[] m_redTable;
        private ushort[] m_greenTable;
        private ushort[] m_blueTable;
        private bool m_ccittFax;

        /// <summary>
        /// Initializes a new instance of the <see cref="PalettedImageExtractor" /> class.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="imageData">The image data.</param>
        /// <param name="filter">Filter that was used to encode the images.</param>
        /// <param name="decodeParams">The decode parameter dictionary.</param>
        public PalettedImageExtractor(ImageImpl image, VirtualStream imageData,
            Filter filter, PdfDictionaryImpl decodeParams)
            : base(image, imageData, decodeParams)
        {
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
            // CCITT fax input is written as a single strip spanning the whole height; other input
            // gets one row per strip.
            tif.SetField(TiffTag.ROWSPERSTRIP, m_ccittFax ? m_image.Height : 1);
            if (doNotCompress)
            {
                tif.SetField(TiffTag.COMPRESSION, Compression.NONE);
            }
            else
            {
                tif.SetField(TiffTag.COMPRESSION, Compression.DEFLATE);
            }

            tif.SetField(TiffTag.PHOTOMETRIC, Photometric.PALETTE);
            tif.SetField(TiffTag.COLORMAP, new object[] {m_redTable, m_greenTable, m_blueTable});

            pdfImageStreamToTiffScanlines(tif);
        }

        private void preparePalette()
        {
            // For example, 4 bits per component gives 16 entries.
            int tableSize = 1 << m_image.BitsPerComponent;

            IndexedColorSpaceImpl iccs = (IndexedColorSpaceImpl)m_image.GetColorSpace();
            short baseComponentCount = iccs.BaseColorSpace.ComponentCount;
            // Indices past NumberOfColors or past the table stay zero, which is black.
            int maxColorIndex = Math.Min(tableSize, iccs.NumberOfColors);
            if (baseComponentCount == 3)
            {
                m_redTable = new ushort[tableSize];
                m_greenTable = new ushort[tableSize];
                m_blueTable = new ushort[tableSize];

                // Counts only complete RGB triplets, so 40 palette bytes allow 13 entries.
                maxColorIndex = Math.Min(maxColorIndex, iccs.Bytes.Length / 3);
                for (int i = 0; i < maxColorIndex; ++i)
                {
                    // Shifting left by 8 widens the 8-bit value to TIFF's 16-bit range, so 0xFF
                    // becomes 0xFF00.
                    m_redTable[i] = (ushort)(iccs.Bytes[i * 3] << 8);
                    m_greenTable[i] = (ushort)(iccs.Bytes[i * 3 + 1] << 8);
                    m_blueTable[i] = (ushort)(iccs.Bytes[i * 3 + 2] << 8);
                }
            }
            else if (baseComponentCount == 1)
            {
                // A single-component base gives gray, so one table serves all three channels.
                ushort[] table = new ushort[tableSize];
                maxColorIndex = Math.Min(maxColorIndex, iccs.Bytes.Length);
                for (int i = 0; i < maxColorIndex; ++i)
                {
                    table[i] = (ushort)(iccs.Bytes[i] << 8);
                }

                m_redTable = table;
                m_greenTable = table;
                m_blueTable = table;
            }
        }
    }
}
