/*
 * Decodes a TIFF stream into a GDI+ bitmap, rewinding the stream first and choosing one of three
 * readers from the directory's tags. Separated images with more than three samples go through a
 * CMYK converter, either tiled or stripped. One-bit bilevel images become 1bpp indexed bitmaps,
 * and everything else is read as packed RGBA. Conversion failures surface as ArgumentException
 * with the inner exception kept, and any half-built bitmap is disposed first. The returned bitmap
 * belongs to the caller.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

using BitMiracle.Quaralix.Pdf.Internal.Images;

internal static class TiffDecoder
{
    public static Bitmap DecodeTiff(Stream tiffData, ILayerFactory layerFactory)
    {
        tiffData.Position = 0;

        var tiffErrorHandler = new TiffErrorHandler(layerFactory);
        using (var image = TiffImage.Open("input", "r", null, new StreamTiffHandler(tiffData), tiffErrorHandler))
        {
            TiffDirectory td = image?.Directory;
            // A null image from Open and a missing directory both mean the data cannot be read.
            if (td == null)
                throw new ArgumentException("TIFF data is invalid.");

            int width = td.ImageWidth;
            int height = td.ImageLength;
            int spp = td.SamplesPerPixel;
            int bps = td.BitsPerSample;
            TiffPhotometric photometric = td.Photometric;

            // Separated data with four or more samples is treated as CMYK, and a fifth sample,
            // when present, is used as alpha.
            if (spp > 3 && photometric == TiffPhotometric.Separated)
                return ReadColorSeparationImage(image, width, height, spp);

            if (IsIndexed(spp, bps, photometric))
                return ReadBilevelImage(image, photometric, width, height);

            return ReadRgbaImage(image, width, height);
        }
    }

    private static bool IsIndexed(int spp, int bps, TiffPhotometric photometric)
    {
        bool isBilevel = photometric == TiffPhotometric.BiLevelFax
                || photometric == TiffPhotometric.MinIsBlack
                || photometric == TiffPhotometric.MinIsWhite;
        // Only one sample of one bit qualifies; an 8-bit MinIsBlack grayscale image, for example,
        // falls through to the RGBA reader.
        return (spp == 1 && bps == 1) & isBilevel;
    }

    private static Bitmap ReadBilevelImage(TiffImage tif, TiffPhotometric photometric, int width, int height)
    {
        Bitmap result = null;
        try
        {
            int stride = tif.RasterScanlineSize();

            result = new Bitmap(width, height, PixelFormat.Format1bppIndexed);
            // Palette index 0 is black and 1 is white, which matches MinIsBlack data directly.
            // MinIsWhite and BiLevelFax data store white as 0, so their bits are inverted, turning
            // an all-white 0x00 byte into 0xFF.
            bool whiteIsZero = photometric != TiffPhotometric.MinIsBlack;
            ColorPalette palette = result.Palette;
            palette.Entries[0] = Color.Black;
            palette.Entries[1] = Color.White;
            result.Palette = palette;

            var scanLine = new byte[stride];
            for (int i = 0; i < height; i++)
            {
                var rect = new Rectangle(0, i, width, 1);
                // Rows are locked and written one at a time, and each TIFF scanline's bytes are
                // copied straight into the 1bpp row.
                using (var bitmapWrapper = new BitmapLocker(result, rect, ImageLockMode.WriteOnly, PixelFormat.Format1bppIndexed))
                {
                    // Fetch the scanline
                    tif.GetScanline(scanLine, i);

                    if (whiteIsZero)
                    {
                        for (int k = 0; k < scanLine.Length; k++)
                            scanLine[k] = (byte)~scanLine[k];
                    }

                    Marshal.Copy(scanLine, 0, bitmapWrapper.ImageData.Scan0, scanLine.Length);
                }
            }
        }
        catch (Exception ex)
        {
            result?.Dispose();
            throw new ArgumentException("Failed to convert TIFF image.", ex);
        }

        return result;
    }

    private static Bitmap ReadRgbaImage(TiffImage tif, int width, int height)
    {
        int[] raster = new int[height * width];
        // The raster holds one packed int per pixel, width times height in all; a false return is
        // treated as unreadable data.
        if (!tif.ReadRgbaImage(width, height, raster))
            throw new ArgumentException("TIFF data is invalid.");

        Bitmap result = null;
        try
        {
            result = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            var rect = new Rectangle(0, 0, result.Width, result.Height);
            using (var bitmapWrapper = new BitmapLocker(result, rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb))
            {
                // We created our bitmap in Format32bppArgb and the pixel format is
                // BGRA on little-endian architecture.
                byte[] scanLine = new byte[bitmapWrapper.ImageData.Stride * bitmapWrapper.ImageData.Height];
                for (int i = 0; i < result.Height; i++)
                {
                    int sourceIndex = i * result.Width;
                    // Raster row i goes to bitmap row height - 1 - i, which flips the image
                    // vertically; with a height of 100, raster row 0 fills bitmap row 99.
                    int destIndex = (result.Height - i - 1) * bitmapWrapper.ImageData.Stride;
                    for (int j = 0; j < result.Width; j++)
                    {
                        // Each packed value keeps red in the low byte, then green, then blue, with
                        // alpha in the top byte.
                        int rgba = raster[sourceIndex++];
                        scanLine[destIndex++] = (byte)((rgba >> 16) & 0xff);    // Blue
                        scanLine[destIndex++] = (byte)((rgba >> 8) & 0xff);     // Green
                        scanLine[destIndex++] = (byte)(rgba & 0xff);            // Red
                        scanLine[destIndex++] = (byte)((rgba >> 24) & 0xff);    // Alpha
                    }
                }

                // The whole bitmap is locked once and written from a single buffer, unlike the
                // readers that work row by row.
                Marshal.Copy(scanLine, 0, bitmapWrapper.ImageData.Scan0, scanLine.Length);
            }
        }
        catch (Exception ex)
        {
            result?.Dispose();
            throw new ArgumentException("Failed to convert TIFF image.", ex);
        }

        return result;
    }

    private static Bitmap ReadColorSeparationImage(TiffImage tif, int width, int height, int spp)
    {
        // The tiled and stripped layouts need different reads but share ConvertCmykToRgb for the
        // pixel conversion.
        if (tif.IsTiled())
            return ReadTiledColorSeparationImage(tif, width, height, spp);

        return ReadStrippedColorSeparationImage(tif, width, height, spp);
    }

    private static Bitmap ReadStrippedColorSeparationImage(TiffImage tif, int width, int height, int spp)
    {
        Bitmap result = null;
        try
        {
            result = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            int stride = tif.ScanlineSize();
            var scanLine = new byte[stride];
            byte[] rowRgb = null;
            for (int i = 0; i < result.Height; i++)
            {
                var rect = new Rectangle(0, i, result.Width, 1);
                using (var bitmapWrapper = new BitmapLocker(result, rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb))
                {
                    if (rowRgb == null)
                        rowRgb = new byte[bitmapWrapper.ImageData.Stride];

                    // Each decoded scanline is converted into a BGRA row buffer that is sized from
                    // the first locked row's stride and reused for the rest.
                    tif.GetScanline(scanLine, i);
                    ConvertCmykToRgb(scanLine, rowRgb, 0, spp);

                    Marshal.Copy(rowRgb, 0, bitmapWrapper.ImageData.Scan0, rowRgb.Length);
                }
            }
        }
        catch (Exception ex)
        {
            result?.Dispose();
            throw new ArgumentException("Failed to convert TIFF image.", ex);
        }

        return result;
    }

    private static Bitmap ReadTiledColorSeparationImage(TiffImage tif, int width, int height, int spp)
    {
        Bitmap result = null;
        try
        {
            result = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            TiffDirectory td = tif.Directory;
            int tileHeight = td.TileLength;
            // Tile counts round up, so partial tiles at the edges are still read: a width of 1000
            // with 256-wide tiles gives 4 columns.
            int verticalTilesCount = (int)Math.Ceiling((double)(height) / tileHeight);

            int tileWidth = td.TileWidth;
            int horizontalTilesCount = (int)Math.Ceiling((double)(width) / tileWidth);

            int scanlineSize = tif.ScanlineSize();
            byte[][] rasterRow = new byte[tileHeight][];
            // tileBuffer holds one decoded tile at one byte per sample. rasterRow keeps tileHeight
            // full-width rows into which the tiles of one band are stitched. Both are reused for
            // every band.
            byte[] tileBuffer = new byte[tileWidth * tileHeight * spp];
            byte[] rowRgb = null;

            int tileStart = 0;
            for (int i = 0; i < verticalTilesCount; i++)
            {
                for (int j = 0; j < horizontalTilesCount; j++)
                {
                    // A single counter, walking band by band and then column by column, gives the
                    // tile index passed to each read.
                    tif.ReadEncodedTile(tileStart++, tileBuffer, 0, tileBuffer.Length);

                    for (int k = 0; k < tileHeight; k++)
                    {
                        if (rasterRow[k] == null)
                            rasterRow[k] = new byte[scanlineSize];

                        int destOffset = j * tileWidth * spp;
                        // The last column copies only the part inside the image: with a width of
                        // 1000, spp of 4 and 256-wide tiles, column 3 starts at byte 3072 and
                        // copies 4000 - 3072 = 928 bytes, not 1024.
                        int count = Math.Min(width * spp - destOffset, tileWidth * spp);

                        Buffer.BlockCopy(tileBuffer, k * tileWidth * spp, rasterRow[k], destOffset, count);
                    }
                }

                // The bottom band may run past the image; with a height of 600 and 256-high tiles,
                // band 2 writes only 600 - 512 = 88 rows.
                int validHeight = Math.Min(tileHeight, height - i * tileHeight);
                for (int k = 0; k < validHeight; k++)
                {
                    var rect = new Rectangle(0, i * tileHeight + k, result.Width, 1);
                    using (var bitmapWrapper = new BitmapLocker(result, rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb))
                    {
                        if (rowRgb == null)
                            rowRgb = new byte[bitmapWrapper.ImageData.Stride];
                        ConvertCmykToRgb(rasterRow[k], rowRgb, 0, spp);

                        Marshal.Copy(rowRgb, 0, bitmapWrapper.ImageData.Scan0, rowRgb.Length);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            result?.Dispose();
            throw new ArgumentException("Failed to convert TIFF image.", ex);
        }

        return result;
    }

    /// <summary>
    /// Converts raster array to actual image data.
    /// </summary>
    /// <param name="row">Source raster array.</param>
    /// <param name="rowRgb">Where to put image data.</param>
    /// <param name="offset">offset in imageData to write from.</param>
    /// <param name="spp">Number of samples per pixel in the source raster.</param>
    private static void ConvertCmykToRgb(byte[] row, byte[] rowRgb, int offset, int spp)
    {
        // The loop steps one pixel of spp bytes at a time over the whole source row and writes
        // four bytes per pixel, so rowRgb must hold four bytes for each source pixel.
        for (int i = 0; i < row.Length; i += spp)
        {
            // Normalize to 0-1 range.
            double inc = row[i] / 255d;
            double im = row[i + 1] / 255d;
            double iy = row[i + 2] / 255d;
            double ik = row[i + 3] / 255d;

            byte alpha;

            // A fifth sample is taken as alpha as is, and four-sample data is opaque; with spp 5
            // and a fifth byte of 128, the pixel comes out about half transparent.
            if (spp > 4)
                alpha = row[i + 4];
            else
                alpha = 255;

            byte r, g, b;
            CmykColor.CmykToRgb(inc, im, iy, ik, out r, out g, out b);

            // Store in image data array.
            rowRgb[offset++] = b;
            rowRgb[offset++] = g;
            rowRgb[offset++] = r;
            rowRgb[offset++] = alpha;
        }
    }
}
