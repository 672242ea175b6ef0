/*
 * Turns TIFF data read from a stream into a GDI+ Bitmap. FromTiffStream reads the image size,
 * samples per pixel, bits per sample and photometric tags, then hands the open Tiff to one of
 * three converters: bilevel, CMYK, or a general path that uses LibTiff's RGBA reader. CMYK images
 * are read by tile or by strip, and both readers fill 32bpp ARGB rows through convertCmykToRgba.
 * Each converter disposes the bitmap it was building when a step throws, and rethrows the error
 * wrapped in ArgumentException.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

using BitMiracle.Quaralix.Pdf.Internal.Colors;
using BitMiracle.Quaralix.Pdf.Internal.Images;
using BitMiracle.Quaralix.Pdf.Internal.Images.TiffRelated;
using BitMiracle.LibTiff.Classic;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling",
        Justification = "Allow 34 classes for the class")]
    static class TiffLoader
    {
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope",
         Justification = "Memory streams and bitmaps should not be disposed")]
        public static Bitmap FromTiffStream(Stream stream)
        {
            // Rewinds the stream so LibTiff parses the header from the start, whatever position
            // the caller left the stream at.
            stream.Position = 0;
            // The Tiff is disposed when this block ends; the returned bitmap holds copied pixels,
            // so it does not depend on it.
            using (Tiff tif = Tiff.ClientOpen("input", "r", null, new TiffAlwaysOpenStream(stream), new LibTiffErrorHandler(new DocumentProblems())))
            {
                // ClientOpen returns null when the data cannot be opened as a TIFF.
                if (tif == null)
                    throw new ArgumentException("TIFF data is invalid.");

                // Each GetField call returns an array of values, and only the first value of each
                // tag is used.
                int width = tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                int height = tif.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                int samplesPerPixel = tif.GetField(TiffTag.SAMPLESPERPIXEL)[0].ToInt();
                int bps = tif.GetField(TiffTag.BITSPERSAMPLE)[0].ToInt();
                Photometric photo = (Photometric)tif.GetField(TiffTag.PHOTOMETRIC)[0].ToInt();

                Bitmap result = null;
                // For example, 4 or 5 SEPARATED samples take the CMYK path, and a 1-sample, 1-bit
                // MINISBLACK image takes the bilevel path. RGB, palette and 8-bit gray go to the
                // general path, and so does a 3-sample SEPARATED image.
                if (samplesPerPixel > 3 && photo == Photometric.SEPARATED)
                    result = fromCmykStream(tif, width, height, samplesPerPixel);
                else if (samplesPerPixel == 1 && bps == 1 && (photo == Photometric.MINISBLACK || photo == Photometric.MINISWHITE))
                    result = fromBlackAndWhiteStream(tif, photo, width, height);
                else
                    result = fromNonCmykStream(tif, width, height);

                return result;
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope",
         Justification = "Bitmaps created in the method are disposed properly even in exception situations")]
        static Bitmap fromBlackAndWhiteStream(Tiff tif, Photometric photo, int width, int height)
        {
            Bitmap result = null;

            try
            {
                int lineSize = tif.ScanlineSize();
                result = new Bitmap(width, height, PixelFormat.Format1bppIndexed);
                // The palette below maps bit 0 to black, which matches MINISBLACK; MINISWHITE
                // stores 0 as white, so its bits must be flipped.
                bool invert = (photo == Photometric.MINISWHITE);

                ColorPalette pal = result.Palette;
                pal.Entries[0] = Color.Black;
                pal.Entries[1] = Color.White;
                result.Palette = pal;

                // One packed row of bits, reused for every row; a 10-pixel-wide image gives 2
                // bytes.
                byte[] tmp = new byte[lineSize];
                for (int i = 0; i < height; ++i)
                {
                    Rectangle rect = new Rectangle(0, i, width, 1);

                    // Locks a single row, so Scan0 points at the start of that row and no stride
                    // arithmetic is needed.
                    using (BitmapLocker locker = new BitmapLocker(result, rect, ImageLockMode.WriteOnly, PixelFormat.Format1bppIndexed))
                    {
                        tif.ReadScanline(tmp, i);
                        if (invert)
                        {
                            // Flips every byte, including the pad bits past the image width; those
                            // bits fall outside the bitmap width.
                            for (int j = 0; j < tmp.Length; j++)
                                tmp[j] = (byte)~tmp[j];
                        }

                        // Copies lineSize bytes; a 1bpp GDI+ row is padded to a multiple of 4
                        // bytes, so it is at least as long as the TIFF row.
                        Marshal.Copy(tmp, 0, locker.ImageData.Scan0, tmp.Length);
                    }
                }
            }
            catch (Exception e)
            {
                // Frees the partly filled bitmap so that only the wrapped exception leaves this
                // method.
                if (result != null)
                    result.Dispose();

                throw new ArgumentException("Failed to convert TIFF image", e);
            }

            return result;
        }

        /// <summary>
        /// Creates a <see cref="Bitmap"/> from non-CMYK TIFF stream.
        /// </summary>
        /// <remarks>
        /// This method handles any TIFF that <see cref="Tiff.ReadRGBAImage"/> knows how to read.
        /// </remarks>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope",
            Justification = "Bitmap is disposed properly even in exception situations")]
        static Bitmap fromNonCmykStream(Tiff tif, int width, int height)
        {
            // checked throws OverflowException for a huge width times height; this runs before the
            // try block, so that exception is not wrapped.
            int[] raster = new int[checked(height * width)];
            // Each int packs one pixel, with R in bits 0-7, G in bits 8-15, B in bits 16-23 and A
            // in bits 24-31.
            if (!tif.ReadRGBAImage(width, height, raster))
                throw new ArgumentException("TIFF data is invalid.");

            Bitmap result = null;

            try
            {
                result = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                Rectangle rect = new Rectangle(0, 0, result.Width, result.Height);

                using (BitmapLocker locker = new BitmapLocker(result, rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb))
                {
                    // Builds the whole locked area in managed memory and copies it to the bitmap
                    // once at the end.
                    byte[] p = new byte[locker.ImageData.Stride * locker.ImageData.Height];

                    for (int pRow = 0; pRow < result.Height; ++pRow)
                    {
                        int rasterRow = pRow * result.Width;
                        // The raster's rows run bottom-up, so raster row pRow goes to bitmap row
                        // height-1-pRow; with height 3, raster row 0 fills bitmap row 2.
                        int pixelRow = (result.Height - pRow - 1) * locker.ImageData.Stride;
                        
                        for (int px = 0; px < result.Width; ++px)
                        {
                            // Format32bppArgb stores each pixel in memory as B, G, R, A, so the
                            // channels are unpacked in that order.
                            int raw = raster[rasterRow++];
                            p[pixelRow++] = (byte)((raw >> 16) & 0xff); // B
                            p[pixelRow++] = (byte)((raw >> 8) & 0xff); // G
                            p[pixelRow++] = (byte)(raw & 0xff); // R
                            p[pixelRow++] = (byte)((raw >> 24) & 0xff); // A
                        }
                    }

                    Marshal.Copy(p, 0, locker.ImageData.Scan0, p.Length);
                }
            }
            catch (Exception e)
            {
                if (result != null)
                    result.Dispose();

                throw new ArgumentException("Failed to convert TIFF image", e);
            }

            return result;
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
            Justification="Split the method later")]
        static Bitmap fromCmykStream(Tiff tif, int width, int height, int samplesPerPixel)
        {
            // Tiled and stripped files need different read calls, but both yield rows of
            // interleaved CMYK(A) samples.
            if (tif.IsTiled())
                return fromTiledCmykStream(tif, width, height, samplesPerPixel);
            else
                return fromStrippedCmykStream(tif, width, height, samplesPerPixel);
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope",
         Justification = "Bitmap is disposed properly even in exception situations")]
        static Bitmap fromStrippedCmykStream(Tiff tif, int width, int height, int samplesPerPixel)
        {
            Bitmap result = null;

            try
            {
                // we reuse the same 'scanline' array for each row
                result = new Bitmap(width, height, PixelFormat.Format32bppArgb);

                // One buffer serves every row. The output buffer is allocated on the first lock,
                // because the stride is only known once a row is locked.
                byte[] scanline = new byte[tif.ScanlineSize()];
                byte[] converted = null;
                for (int row = 0; row < result.Height; row++)
                {
                    Rectangle rect = new Rectangle(0, row, result.Width, 1);

                    using (BitmapLocker locker = new BitmapLocker(result, rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb))
                    {
                        if (converted == null)
                            converted = new byte[locker.ImageData.Stride];

                        tif.ReadScanline(scanline, row);
                        // The converter walks the whole scanline, 4 or 5 bytes per pixel, and
                        // writes 4 bytes per pixel into converted.
                        convertCmykToRgba(scanline, converted, 0, samplesPerPixel);

                        Marshal.Copy(converted, 0, locker.ImageData.Scan0, converted.Length);
                    }
                }
            }
            catch (Exception e)
            {
                if (result != null)
                    result.Dispose();

                throw new ArgumentException("Failed to convert TIFF image", e);
            }

            return result;
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope",
         Justification = "Bitmap is disposed properly even in exception situations")]
        static Bitmap fromTiledCmykStream(Tiff tif, int width, int height, int samplesPerPixel)
        {
            Bitmap result = null;

            try
            {
                result = new Bitmap(width, height, PixelFormat.Format32bppArgb);

                // I know only two cases for 'samplesPerPixel': 4 will give CMYK that will be converted,
                // 5 will give CMYK + A that will be converted.
                int tileHeight = tif.GetField(TiffTag.TILELENGTH)[0].ToInt();
                int tileWidth = tif.GetField(TiffTag.TILEWIDTH)[0].ToInt();
                // Zero sizes would make the tile counts below divide by zero and give empty
                // buffers.
                if (tileHeight <= 0 || tileWidth <= 0 || samplesPerPixel <= 0)
                    throw new ArgumentException("TIFF data is invalid.");

                // Both counts round up so partial tiles at the edges are included; height 100 with
                // tileHeight 64 gives 2 tile rows.
                int tileVertCount = (int)Math.Ceiling((double)height / tileHeight);
                int tileHorzCount = (int)Math.Ceiling((double)width / tileWidth);

                int scanlineSize = tif.ScanlineSize();
                // Each scanline buffer must hold width*samplesPerPixel bytes, because that is the
                // farthest point the BlockCopy below writes to.
                if (scanlineSize < checked(width * samplesPerPixel))
                    throw new ArgumentException("TIFF data is invalid.");

                // Holds one band of assembled image rows, one tile high. Each row buffer is
                // allocated once and then overwritten for every later band.
                byte[][] scanline = new byte[tileHeight][];
                var tileChunk = new byte[checked(tileWidth * tileHeight * samplesPerPixel)];

                byte[] current = null;

                // Tiles are numbered left to right within a band, then band by band, so a single
                // counter follows the loop order.
                int tile = 0;
                for (int tileVert = 0; tileVert < tileVertCount; tileVert++)
                {
                    for (int tileHorz = 0; tileHorz < tileHorzCount; tileHorz++)
                    {
                        // Decodes one whole tile into tileChunk, with rows
                        // tileWidth*samplesPerPixel bytes apart, padding included.
                        tif.ReadEncodedTile(tile++, tileChunk, 0, tileChunk.Length);
                        // we need to remap pixels from tile to samples because
                        // tile's bytes have a tile layout and contain a tile's padding pixels
                        // but scanlineResult needs a tightly packed layout

                        for (int tileRow = 0; tileRow < tileHeight; tileRow++)
                        {
                            if (scanline[tileRow] == null)
                                scanline[tileRow] = new byte[scanlineSize];

                            // Now we'll copy 'only' bytes that fall in a real picture to the scanline bytes.
                            // We don't copy padding bytes to scanline.
                            // Remember that the padding bytes may be still present in a tile.
                            int dstOffset = tileHorz * tileWidth * samplesPerPixel;
                            // With width 7, tileWidth 4 and 4 samples, the second tile gets
                            // dstOffset 16 and length min(28-16, 16) = 12, so its padding pixel is
                            // dropped.
                            int length = Math.Min(width * samplesPerPixel - dstOffset,
                                           tileWidth * samplesPerPixel);

                            // Example:
                            //
                            // Let the width of the tif is 7px.
                            // Let tile's width is 4.
                            // Then there are two tiles per tile's row.
                            //
                            // The first tile will be all real pixels.
                            // But pixels in the second tile are 3 real pixels and 
                            // 1 padding pixel.
                            // Here is the tile:
                            // rrrp
                            // where r is the real pixel and p is the padding pixel.
                            // 
                            // At some iteration we'll copy 4 pixels to an array
                            // for the first tile.
                            // For the second one we need to copy r, r and r only.
                            //
                            Buffer.BlockCopy(tileChunk, tileRow * tileWidth * samplesPerPixel,
                                scanline[tileRow], dstOffset, length);
                        }
                    }

                    // rows in tile can be redundant
                    // in this case tileHeight != height in tile
                    // but the real data ends in roundedHeight
                    int roundedHeight = Math.Min(tileHeight,
                        height - tileVert * tileHeight);

                    // With height 100 and tileHeight 64, band 1 gives min(64, 36) = 36 real rows;
                    // the padded rows are never written.
                    for (int row = 0; row < roundedHeight; row++)
                    {
                        Rectangle rect = new Rectangle(0, tileVert * tileHeight + row,
                            result.Width, 1);

                        using (BitmapLocker locker = new BitmapLocker(result, rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb))
                        {
                            if (current == null)
                                current = new byte[locker.ImageData.Stride];

                            // scanline[row] is scanlineSize bytes long, so the converter also
                            // walks any bytes past the image width.
                            convertCmykToRgba(scanline[row], current, 0, samplesPerPixel);

                            Marshal.Copy(current, 0, locker.ImageData.Scan0, current.Length);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (result != null)
                    result.Dispose();

                throw new ArgumentException("Failed to convert TIFF image", e);
            }

            return result;
        }

        /// <summary>
        /// Writes 4 bytes per input pixel in B, G, R, A order, starting at rgbOffset. The caller
        /// must size rgb for every sample group in cmyk.
        /// </summary>
        static void convertCmykToRgba(byte[] cmyk, byte[] rgb, int rgbOffset, int samplesPerPixel)
        {
            for (int i = 0; i < cmyk.Length; i += samplesPerPixel)
            {
                // Scales each 0-255 sample to 0..1 for the color conversion.
                double c = cmyk[i + 0] / 255.0;
                double m = cmyk[i + 1] / 255.0;
                double y = cmyk[i + 2] / 255.0;
                double k = cmyk[i + 3] / 255.0;

                byte alpha;
                // A fifth sample is copied unscaled as alpha; samples after the fifth are skipped
                // by the stride; with only 4 samples the pixel is opaque.
                if (samplesPerPixel > 4)
                    alpha = cmyk[i + 4];
                else
                    alpha = 255;

                double red, green, blue;
                CmykColorImpl.ConvertCmykToRgb(c, m, y, k, out red, out green, out blue);

                // We could use 'Clamp' method here but it will be a bit
                // slow for huge images
                rgb[rgbOffset++] = (byte)blue;
                // Same B, G, R, A byte order as fromNonCmykStream, which matches Format32bppArgb
                // memory layout.
                rgb[rgbOffset++] = (byte)green;
                rgb[rgbOffset++] = (byte)red;
                rgb[rgbOffset++] = alpha;
            }
        }
    }
}
