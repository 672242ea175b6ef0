/*
 * Turns an indexed (palette) PDF image into the data a TIFF writer needs, choosing a strategy once
 * in the constructor. Gray or RGB palettes are written as a TIFF colormap through ExtractPalette,
 * so pixel indices stay untouched. CMYK palettes cannot be stored that way, so a
 * CmykPaletteApplicator converts each scanline or tile before it is written. Callers read
 * CanExtractPalette and ShouldApplyPalette to pick a path. When neither is true, nothing is done.
 */
using BitMiracle.Quaralix.Pdf.Internal.Colors;
using BitMiracle.LibTiff.Classic;

namespace BitMiracle.Quaralix.Pdf.Internal.Images.Extraction
{
    internal class PaletteProcessor
    {
        private ImageImpl m_image;
        private bool m_shouldExtractPalette;
        private CmykPaletteApplicator m_paletteApplicator;

        /// <summary>
        /// For a non-indexed color space the constructor returns early, leaving m_image null and
        /// both flags false.
        /// </summary>
        public PaletteProcessor(ImageImpl image)
        {
            if (!(image.GetColorSpace() is IndexedColorSpaceImpl))
                return;

            m_image = image;

            IndexedColorSpaceImpl cs = (IndexedColorSpaceImpl)image.GetColorSpace();
            short baseComponentCount = cs.BaseColorSpace.ComponentCount;

            // Base spaces with 1 or 3 components map directly onto a TIFF palette. Any other count
            // except 4 leaves both flags false.
            if (baseComponentCount == 3 || baseComponentCount == 1)
            {
                m_shouldExtractPalette = true;
                return;
            }

            if (baseComponentCount == 4)
                m_paletteApplicator = new CmykPaletteApplicator(image);
        }

        public bool CanExtractPalette
        {
            get { return m_shouldExtractPalette; }
        }

        public bool ShouldApplyPalette
        {
            get { return m_paletteApplicator != null; }
        }

        public void ExtractPalette(Tiff tif)
        {
            tif.SetField(TiffTag.PHOTOMETRIC, Photometric.PALETTE);

            // The colormap must hold one entry per possible index value: 8 bits per component
            // gives 1 << 8 = 256 entries.
            int values = 1 << m_image.BitsPerComponent;
            IndexedColorSpaceImpl cs = (IndexedColorSpaceImpl)m_image.GetColorSpace();

            int baseComponentCount = cs.BaseColorSpace.ComponentCount;
            // Only the colors the palette actually defines are copied. With 256 slots and 200
            // colors, entries 200 to 255 stay zero.
            int j = System.Math.Min(values, cs.NumberOfColors);
            if (baseComponentCount == 3)
            {
                ushort[] colormapRed = new ushort[values];
                ushort[] colormapGreen = new ushort[values];
                ushort[] colormapBlue = new ushort[values];
                for (int i = 0; i < j; i++)
                {
                    // TIFF colormap entries are 16-bit, so each 8-bit byte is shifted into the
                    // high byte: 0xFF becomes 0xFF00 (65280).
                    colormapRed[i] = (ushort)((int)cs.Bytes[i * 3 + 0] << 8);
                    colormapGreen[i] = (ushort)((int)cs.Bytes[i * 3 + 1] << 8);
                    colormapBlue[i] = (ushort)((int)cs.Bytes[i * 3 + 2] << 8);
                }

                tif.SetField(TiffTag.COLORMAP, colormapRed, colormapGreen, colormapBlue);
                return;
            }

            if (baseComponentCount == 1)
            {
                ushort[] colormap = new ushort[values];
                for (int i = 0; i < j; i++)
                    colormap[i] = (ushort)(cs.Bytes[i] << 8);

                // A gray palette is written as three identical channels, giving equal red, green
                // and blue for each index.
                tif.SetField(TiffTag.COLORMAP, colormap, colormap, colormap);
            }
        }

        /// <summary>
        /// Only valid when ShouldApplyPalette is true, because the applicator exists only for
        /// 4-component bases.
        /// </summary>
        public void ApplyPaletteAndWriteScanline(Tiff tif, byte[] scanline, int index)
        {
            m_paletteApplicator.ApplyPaletteAndWriteScanline(tif, scanline, index);
        }

        public void ApplyPaletteAndWriteTile(Tiff tif, byte[] tile, int index)
        {
            m_paletteApplicator.ApplyPaletteAndWriteTile(tif, tile, index);
        }
    }
}
