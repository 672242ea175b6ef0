/*
 * Helpers for the GDI+ renderer: conversions between 72-per-inch points and device resolution,
 * bitmap creation and copying, PDF image decoding with masks, pixel-run clip paths and small
 * matrix helpers. ExtractImage packs each pixel as one int, 0xAARRGGBB, from the image's RGB bytes
 * and lets one mask step overwrite the top byte. AddBitmapRectangles turns runs of matching pixels
 * in a 1- or 8-bit indexed bitmap into path rectangles.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Internal;
using BitMiracle.Quaralix.Pdf.Internal.Images;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

using ILayerFactory = BitMiracle.Quaralix.Pdf.Internal.IDocument;

internal static class GraphicsHelper
{
    private const double Dpi = 72.0;

    private static readonly LogWrapper Log = new LogWrapper("GdiUtils");

    /// <summary>
    /// Returns 72 divided by input; at 96 dpi this is 0.75, the factor ApplyDpiScale and ScalePath
    /// scale by.
    /// </summary>
    public static double PixelsToPoints(float input)
    {
        return Dpi / input;
    }

    /// <summary>
    /// Returns input divided by 72, so 144 gives 2.
    /// </summary>
    public static double PointsToPixels(float input)
    {
        return input / Dpi;
    }

    /// <summary>
    /// Scales the transform by 72/dpi, so that drawing given in pixels at the device's resolution
    /// takes one unit of the Graphics per point.
    /// </summary>
    public static void ApplyDpiScale(Graphics g)
    {
        float sx = (float)PixelsToPoints(g.DpiX);
        float sy = (float)PixelsToPoints(g.DpiY);
        g.ScaleTransform(sx, sy);
    }

    public static void ScalePath(GraphicsPath path, float dpiX, float dpiY)
    {
        // Example: at 144 dpi both factors are 0.5, shrinking a path measured in device pixels to
        // points.
        float convertedInX = (float)PixelsToPoints(dpiX);
        float convertedInY = (float)PixelsToPoints(dpiY);
        using Matrix m = new Matrix(convertedInX, 0.0f, 0.0f, convertedInY, 0.0f, 0.0f);
        path.Transform(m);
    }

    public static int RoundUpToInch(double size)
    {
        // Truncates and then rounds up to a multiple of 72: 100.7 becomes 100 and then 144, while
        // 144 stays 144.
        int result = (int)size;

        if (result % Dpi == 0)
        {
            return result;
        }
        else
        {
            return (int)Dpi * ((result / (int)Dpi) + 1);
        }
    }

    public static Bitmap CreateBitmap(
        Size size,
        double dpiX,
        double dpiY,
        ILayerFactory log)
    {
        Bitmap? bitmap = null;
        try
        {
            bitmap = new Bitmap(
                size.Width,
                size.Height,
                PixelFormat.Format32bppArgb);
            bitmap.SetResolution((float)dpiX, (float)dpiY);

            return bitmap;
        }
        catch (Exception e)
        {
            // Any partly created bitmap is disposed and the size and resolution logged before a
            // PdfException about the size replaces the GDI+ error.
            bitmap?.Dispose();
            Log.Error(string.Format("Failed to create {0}x{1} bitmap with {2} by {3} dpi.", size.Width, size.Height, dpiX, dpiY), e);
            throw new PdfException(
                "Can't create output image - size is too big. Probably resolution or zoom is very high.", e);
        }
    }

    public static byte[] CopyBitmapBytes(BitmapData data)
    {
        // Stride includes each row's padding, so the copy holds whole padded rows.
        var result = new byte[data.Stride * data.Height];
        Marshal.Copy(data.Scan0, result, 0, result.Length);
        return result;
    }

    /// <summary>
    /// Decodes a PDF image into an ARGB bitmap: its RGB pixels with the alpha of its stencil
    /// mask, /Mask image, colour-key /Mask or /SMask. A stencil mask paints the given colour.
    /// Ownership of the bitmap passes to the returned CachedImage.
    /// </summary>
    public static CachedImage ExtractImage(ImageImpl image, Color stencilColor)
    {
        int width = image.Width;
        int height = image.Height;
        byte[] rgb = image.GetRgbPixels();
        if (rgb.Length < width * height * 3)
        {
            // JPX data may give its own size.
            int pixels = rgb.Length / 3;
            // Example: 600 RGB bytes with a height of 10 give 200 pixels, so width becomes 20;
            // when the pixel count doesn't divide by height, width is left as declared.
            if (height > 0 && pixels % height == 0)
                width = pixels / height;
        }

        int[] argb = new int[width * height];
        if (image.IsMask)
        {
            // A first sample of 0 paints the stencil colour; anything else stays fully
            // transparent.
            int color = stencilColor.ToArgb();
            for (int i = 0; i < argb.Length; i++)
                argb[i] = rgb[i * 3] == 0 ? color : 0;
        }
        else
        {
            // Alpha 0xFF goes in the top byte, then red, green and blue from each 3-byte triple.
            for (int i = 0; i < argb.Length; i++)
                argb[i] = unchecked((int)0xFF000000) | (rgb[i * 3] << 16) | (rgb[i * 3 + 1] << 8) | rgb[i * 3 + 2];

            // Only one masking kind applies, chosen in this order: soft mask, /Mask image, colour
            // key.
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
        return new CachedImage(bitmap);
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
            // Nearest sample: with height 100 and mask height 50, row 37 reads mask row 37*50/100
            // = 18; Math.Min keeps the index inside the mask.
            int my = Math.Min(maskHeight - 1, y * maskHeight / height);
            for (int x = 0; x < width; x++)
            {
                int mx = Math.Min(maskWidth - 1, x * maskWidth / width);
                int value = maskRgb[(my * maskWidth + mx) * 3];
                // Only the red byte of each mask pixel is read; a stencil sample of 0 becomes
                // fully opaque, and a soft mask's value is the alpha itself.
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
            // /Mask holds a minimum and maximum per component; entries that aren't numbers count
            // as 0.
            limits[i] = number != null ? number.IntValue : 0;
        }

        byte[] samples = image.GetSamples();
        int width = image.Width;
        // Rows of samples are padded to whole bytes: width 3 with three 4-bit components is 36
        // bits, so 5 bytes per row.
        int rowLength = (width * count * bpc + 7) / 8;
        for (int y = 0; y < image.Height; y++)
        {
            // The bit cursor restarts at each row's first byte and advances by bpc for every
            // component read.
            int bit = y * rowLength * 8;
            for (int x = 0; x < width; x++)
            {
                bool inside = true;
                for (int c = 0; c < count; c++, bit += bpc)
                {
                    int value = ImageImpl.ReadSample(samples, bit, bpc);
                    if (value < limits[c * 2] || value > limits[c * 2 + 1])
                        inside = false;
                }

                int i = y * width + x;
                // The bound check keeps the index inside argb, whose size follows the width
                // ExtractImage used.
                if (inside && i < argb.Length)
                    argb[i] &= 0x00FFFFFF;
            }
        }
    }

    public static void AddBitmapRectangles(Bitmap bitmap, GraphicsPath path)
    {
        using var bitmapLocker = new BitmapLocker(bitmap, ImageLockMode.ReadOnly);
        BitmapData data = bitmapLocker.ImageData;
        byte[] rawData = CopyBitmapBytes(data);

        // A run must match 0xFF in 8-bit indexed data and 1 in 1-bit data; any other pixel format
        // throws in compareWithMaskColor.
        byte maskColor;
        if (data.PixelFormat == PixelFormat.Format8bppIndexed)
        {
            maskColor = 0xFF;
        }
        else
        {
            maskColor = 1;
        }

        for (int i = 0; i < data.Height; ++i)
        {
            for (int j = 0; j < data.Width; ++j)
            {
                if (compareWithMaskColor(data, rawData, i, j, maskColor) == 0)
                {
                    int end = j + 1;
                    while (end < data.Width)
                    {
                        if (compareWithMaskColor(data, rawData, i, end, maskColor) != 0)
                        {
                            break;
                        }

                        ++end;
                    }

                    // Each run of matching pixels becomes one rectangle one pixel high; j jumps to
                    // end, and the loop's increment then skips that pixel, which is known not to
                    // match.
                    path.AddRectangle(new Rectangle(j, i, end - j, 1));
                    j = end;
                }
            }
        }
    }

    public static float GetDeterminant(Matrix m)
    {
        // Determinant of the 2x2 linear part; offsets play no part.
        return (m.Elements[0] * m.Elements[3]) - (m.Elements[1] * m.Elements[2]);
    }

    public static void ClipToPath(Graphics g, GraphicsPath path, CombineMode mode)
    {
        using var clip = new Region(path);
        g.SetClip(clip, mode);
    }

    private static int compareWithMaskColor(
        BitmapData data,
        byte[] rawData,
        int row,
        int column,
        byte maskColor)
    {
        switch (data.PixelFormat)
        {
            case PixelFormat.Format1bppIndexed:
                // Pixels are packed most significant bit first: column 10 reads byte 1 of the row
                // with bitOffset 2 and shifts right by 5 to bring that bit to the lowest place.
                int linearPosition = (row * data.Stride) + (column / 8);
                int bitOffset = column % 8;
                byte pixelValue = rawData[linearPosition];
                pixelValue >>= (8 - bitOffset - 1);
                pixelValue &= 0x01;
                return pixelValue.CompareTo(maskColor);
            case PixelFormat.Format8bppIndexed:
                int absolute = (row * data.Stride) + column;
                return rawData[absolute].CompareTo(maskColor);
        }

        throw new InvalidOperationException();
    }
}
