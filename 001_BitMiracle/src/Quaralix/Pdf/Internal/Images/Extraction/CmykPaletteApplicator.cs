/*
 * Expands packed palette indices into four bytes per pixel taken from the indexed colorspace's
 * lookup table, then passes each expanded scanline or tile to LibTiff for writing. The constructor
 * checks the palette size and works out the packed row length, and both write methods share
 * applyPalette. The tile buffer is kept between calls and reused while the required size stays the
 * same.
 */
using System;
using BitMiracle.Quaralix.Pdf.Internal.Colors;
using BitMiracle.LibTiff.Classic;

namespace BitMiracle.Quaralix.Pdf.Internal.Images.Extraction
{
    internal class CmykPaletteApplicator
    {
        private int m_hival;
        private int m_bytesPerRow;
        private int m_bitsPerComponent;
        private int m_width;
        private byte[] m_colorTable;

        private byte[] m_row;
        private byte[] m_tile;

        public CmykPaletteApplicator(ImageImpl image)
        {
            IndexedColorSpaceImpl cs = (IndexedColorSpaceImpl)image.GetColorSpace();

            m_hival = cs.NumberOfColors - 1;
            if (m_hival < 0 || m_hival > 255)
                throw new PdfException("Unsupported or invalid colorspace.");

            m_colorTable = cs.Bytes;
            int expectedColorTableLength = (m_hival + 1) * cs.BaseColorSpace.ComponentCount;
            // The two tests together reject only a table shorter than expected; a longer table is
            // accepted and its extra bytes are ignored.
            if (m_colorTable.Length != expectedColorTableLength && m_colorTable.Length < expectedColorTableLength)
                throw new PdfException("Unsupported or invalid colorspace.");

            m_bitsPerComponent = image.BitsPerComponent;
            m_width = image.Width;
            // Rows are rounded up to whole bytes: 4 bits, 1 component and width 5 give 20 bits, so
            // 3 bytes.
            int rowBits = image.BitsPerComponent * image.ComponentCount * image.Width;
            m_bytesPerRow = rowBits / 8;
            if (rowBits % 8 != 0)
                m_bytesPerRow++;

            m_row = new byte[m_width * 4];
        }

        public void ApplyPaletteAndWriteScanline(Tiff tif, byte[] scanline, int scanlineIndex)
        {
            if (scanline.Length != m_bytesPerRow)
                throw new ArgumentOutOfRangeException("scanline");

            applyPalette(scanline, m_row);
            tif.WriteScanline(m_row, scanlineIndex);
        }

        public void ApplyPaletteAndWriteTile(Tiff tif, byte[] tile, int index)
        {
            // Each source byte holds 8 / m_bitsPerComponent indices, and each index becomes 4
            // bytes. For example, a 100-byte tile at 2 bits gives 100 * 4 * 4 = 1600.
            int desiredTileBufferLength = tile.Length * 4 * (8 / m_bitsPerComponent);
            if (m_tile == null || m_tile.Length != desiredTileBufferLength)
                m_tile = new byte[desiredTileBufferLength];

            applyPalette(tile, m_tile);
            tif.WriteEncodedTile(index, m_tile, m_tile.Length);
        }

        private void applyPalette(byte[] source, byte[] dest)
        {
            int n = 0;
            int bitOffset = 0;
            // Stops at whichever ends first, the source bits or the output buffer, so unused
            // padding bits at the end of a row are not expanded.
            while (bitOffset + m_bitsPerComponent <= source.Length * 8 && n < dest.Length)
            {
                // Palette indices are packed most significant bit first.
                int srcIndex = ImageImpl.ReadSample(source, bitOffset, m_bitsPerComponent);
                // An index above the highest palette entry is clamped to that entry instead of
                // reading past the table.
                if (srcIndex > m_hival)
                    srcIndex = m_hival;
                int colorIndex = srcIndex * 4;
                dest[n++] = m_colorTable[colorIndex + 0];
                dest[n++] = m_colorTable[colorIndex + 1];
                dest[n++] = m_colorTable[colorIndex + 2];
                dest[n++] = m_colorTable[colorIndex + 3];
                bitOffset += m_bitsPerComponent;
            }
        }
    }
}
