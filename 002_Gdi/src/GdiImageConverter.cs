/*
 * Resizes bitmaps either up, by repeating each pixel into a block, or down, by averaging each
 * block of source pixels into one. Both methods copy the bitmap into a flat int array with
 * CanvasLayer.ReadPixels, read each pixel's channels as alpha, red, green and blue from the high
 * byte down, and build the result in a new array. They then write that array into a fresh 32-bit
 * ARGB bitmap of the new size with CanvasLayer.WritePixels.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

/// <summary>
/// Scales a decoded image to the device pixels it covers.
/// </summary>
internal static partial class GdiImageConverter
{
    /// <summary>
    /// The bitmap with each pixel repeated into a block of the given size (the result limited
    /// to about 16 million pixels).
    /// </summary>
    public static Bitmap Enlarge(Bitmap bitmap, int factorX, int factorY)
    {
        const long MaxPixels = 16L * 1024 * 1024;
        int width = bitmap.Width;
        int height = bitmap.Height;
        // Halves the larger factor until the result fits, so 2000x2000 with factors 4 and 4 (64M
        // pixels) becomes 2 and 4 (32M), then 2 and 2 (16M). The loop stops at 1 and 1 even if the
        // image is still too big.
        while ((long)width * factorX * height * factorY > MaxPixels && (factorX > 1 || factorY > 1))
        {
            if (factorX >= factorY)
                factorX = Math.Max(1, factorX / 2);
            else
                factorY = Math.Max(1, factorY / 2);
        }

        int[] source = CanvasLayer.ReadPixels(bitmap);
        int newWidth = width * factorX;
        int newHeight = height * factorY;
        int[] pixels = new int[newWidth * newHeight];
        for (int y = 0; y < newHeight; y++)
        {
            // Integer division maps each output row back to its source row, so with factorY 3
            // output rows 0 to 2 all read source row 0.
            int sourceRow = (y / factorY) * width;
            for (int x = 0; x < newWidth; x++)
                pixels[y * newWidth + x] = source[sourceRow + x / factorX];
        }

        Bitmap result = new Bitmap(newWidth, newHeight, PixelFormat.Format32bppArgb);
        CanvasLayer.WritePixels(result, pixels);
        return result;
    }

    /// <summary>
    /// The bitmap made smaller by averaging the pixels each new pixel covers (colours weighted
    /// by their alpha).
    /// </summary>
    public static Bitmap Reduce(Bitmap bitmap, int newWidth, int newHeight)
    {
        int width = bitmap.Width;
        int height = bitmap.Height;
        int[] source = CanvasLayer.ReadPixels(bitmap);
        int[] pixels = new int[newWidth * newHeight];
        for (int y = 0; y < newHeight; y++)
        {
            // Block bounds come from integer division, so shrinking width 10 to 4 gives source
            // columns 0-2, 2-5, 5-7 and 7-10.
            int y0 = y * height / newHeight;
            // The Max keeps each block at least one pixel wide when a new size is larger than the
            // source.
            int y1 = Math.Max(y0 + 1, (y + 1) * height / newHeight);
            for (int x = 0; x < newWidth; x++)
            {
                int x0 = x * width / newWidth;
                int x1 = Math.Max(x0 + 1, (x + 1) * width / newWidth);
                long a = 0, r = 0, g = 0, b = 0;
                for (int sy = y0; sy < y1; sy++)
                {
                    for (int sx = x0; sx < x1; sx++)
                    {
                        int pixel = source[sy * width + sx];
                        int alpha = (pixel >> 24) & 0xFF;
                        a += alpha;
                        // Each colour is weighted by its alpha, so fully transparent pixels add
                        // nothing to the colour of the result.
                        r += ((pixel >> 16) & 0xFF) * alpha;
                        g += ((pixel >> 8) & 0xFF) * alpha;
                        b += (pixel & 0xFF) * alpha;
                    }
                }

                int count = (y1 - y0) * (x1 - x0);
                int value = 0;
                if (a != 0)
                {
                    // Alpha is the plain mean over the block, while each colour is divided by the
                    // alpha sum, giving an alpha-weighted mean; a block with no alpha stays 0.
                    value = ((int)(a / count) << 24) | ((int)(r / a) << 16) | ((int)(g / a) << 8) | (int)(b / a);
                }

                pixels[y * newWidth + x] = value;
            }
        }

        Bitmap result = new Bitmap(newWidth, newHeight, PixelFormat.Format32bppArgb);
        CanvasLayer.WritePixels(result, pixels);
        return result;
    }
}
