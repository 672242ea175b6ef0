using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

using BitMiracle.Quaralix.Pdf.Internal.Images;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

/// <summary>
/// Turns a PDF image into an ARGB bitmap: its RGB pixels with the alpha of its stencil mask,
/// /Mask image, colour-key /Mask or /SMask. A stencil mask paints the given colour.
/// </summary>
internal static partial class GdiImageConverter
{
    public static Bitmap ToBitmap(ImageImpl image, double[] stencilColor)
    {
        int width = image.Width;
        int height = image.Height;
        byte[] rgb = image.GetRgbPixels();
        if (rgb.Length < width * height * 3)
        {
            // JPX data may give its own size.
            int pixels = rgb.Length / 3;
            if (height > 0 && pixels % height == 0)
                width = pixels / height;
        }

        int[] argb = new int[width * height];
        if (image.IsMask)
        {
            int color = (toByte(stencilColor[0]) << 16) | (toByte(stencilColor[1]) << 8) | toByte(stencilColor[2]);
            for (int i = 0; i < argb.Length; i++)
                argb[i] = rgb[i * 3] == 0 ? unchecked((int)0xFF000000) | color : 0;
        }
        else
        {
            for (int i = 0; i < argb.Length; i++)
                argb[i] = unchecked((int)0xFF000000) | (rgb[i * 3] << 16) | (rgb[i * 3 + 1] << 8) | rgb[i * 3 + 2];

            ImageImpl mask = image.SoftMaskImage;
            if (mask != null)
            {
                applyMask(argb, width, height, mask, false);
            }
            else if ((mask = image.MaskImage) != null)
            {
                applyMask(argb, width, height, mask, true);
            }
            else if (image.MaskColor != null)
            {
                applyColorKey(argb, image);
            }
        }

        Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
        CanvasLayer.WritePixels(bitmap, argb);
        return bitmap;
    }

    private static int toByte(double value)
    {
        return (int)Math.Round(Math.Max(0, Math.Min(1, value)) * 255);
    }

    /// <summary>
    /// The mask's grey (of a soft mask) or its painted samples (of a stencil mask) as alpha,
    /// scaled to the image size by nearest sample.
    /// </summary>
    private static void applyMask(int[] argb, int width, int height, ImageImpl mask, bool stencil)
    {
        int maskWidth = mask.Width;
        int maskHeight = mask.Height;
        byte[] maskRgb = mask.GetRgbPixels();
        if (maskWidth <= 0 || maskHeight <= 0 || maskRgb.Length < maskWidth * maskHeight * 3)
            return;

        for (int y = 0; y < height; y++)
        {
            int my = Math.Min(maskHeight - 1, y * maskHeight / height);
            for (int x = 0; x < width; x++)
            {
                int mx = Math.Min(maskWidth - 1, x * maskWidth / width);
                int value = maskRgb[(my * maskWidth + mx) * 3];
                int alpha = stencil ? (value == 0 ? 255 : 0) : value;
                int i = y * width + x;
                argb[i] = (argb[i] & 0x00FFFFFF) | (alpha << 24);
            }
        }
    }

    /// <summary>
    /// Colour-key masking: pixels whose every sample lies in its range of /Mask are not painted.
    /// </summary>
    private static void applyColorKey(int[] argb, ImageImpl image)
    {
        PdfArrayImpl ranges = image.MaskColor;
        int count = image.ComponentCount;
        int bpc = image.BitsPerComponent;
        if (ranges.Count < count * 2 || bpc == 0)
            return;

        long[] limits = new long[count * 2];
        for (int i = 0; i < limits.Length; i++)
        {
            PdfNumberImpl number = ranges[i] as PdfNumberImpl;
            limits[i] = number != null ? number.IntValue : 0;
        }

        byte[] samples = image.GetSamples();
        int width = image.Width;
        int rowLength = (width * count * bpc + 7) / 8;
        for (int y = 0; y < image.Height; y++)
        {
            long bit = (long)y * rowLength * 8;
            for (int x = 0; x < width; x++)
            {
                bool inside = true;
                for (int c = 0; c < count; c++)
                {
                    long value = 0;
                    for (int b = 0; b < bpc; b++, bit++)
                        value = (value << 1) | (long)((samples[bit >> 3] >> (7 - (int)(bit & 7))) & 1);

                    if (value < limits[c * 2] || value > limits[c * 2 + 1])
                        inside = false;
                }

                int i = y * width + x;
                if (inside && i < argb.Length)
                    argb[i] &= 0x00FFFFFF;
            }
        }
    }

    /// <summary>
    /// The bitmap with each pixel repeated into a block of the given size (the result limited
    /// to about 16 million pixels).
    /// </summary>
    public static Bitmap Enlarge(Bitmap bitmap, int factorX, int factorY)
    {
        const long MaxPixels = 16L * 1024 * 1024;
        int width = bitmap.Width;
        int height = bitmap.Height;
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
            int y0 = y * height / newHeight;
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
                        r += ((pixel >> 16) & 0xFF) * alpha;
                        g += ((pixel >> 8) & 0xFF) * alpha;
                        b += (pixel & 0xFF) * alpha;
                    }
                }

                int count = (y1 - y0) * (x1 - x0);
                int value = 0;
                if (a != 0)
                {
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
