using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using BitMiracle.Quaralix.Pdf;

internal static class GraphicsHelper
{
    private const double Dpi = 72.0;

    /// <summary>
    /// Despite the name, this returns 72/dpi, the factor that maps pixels to points. At 96 dpi it
    /// gives 0.75.
    /// </summary>
    public static double PixelsToPoints(float input)
    {
        return Dpi / input;
    }

    public static double PointsToPixels(float input)
    {
        return input / Dpi;
    }

    /// <summary>
    /// Scales the transform so later drawing is specified in 1/72-inch units on this device.
    /// </summary>
    public static void ApplyDpiScale(Graphics g)
    {
        float sx = (float)PixelsToPoints(g.DpiX);
        float sy = (float)PixelsToPoints(g.DpiY);
        g.ScaleTransform(sx, sy);
    }

    public static void ScalePath(GraphicsPath path, float dpiX, float dpiY)
    {
        float convertedInX = (float)PixelsToPoints(dpiX);
        float convertedInY = (float)PixelsToPoints(dpiY);
        using Matrix m = new Matrix(convertedInX, 0.0f, 0.0f, convertedInY, 0.0f, 0.0f);
        path.Transform(m);
    }

    /// <summary>
    /// Rounds up to the next multiple of 72 after truncation. For example, 100.9 → 100 → 144, while
    /// 144 stays 144. This is what scaleToImage relies on.
    /// </summary>
    public static int RoundUpToInch(double size)
    {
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
            bitmap?.Dispose();
            Log.Error(getLogger(log), e, "Failed to create {Width}x{Height} bitmap with {DpiX} by {DpiY} dpi.", size.Width, size.Height, dpiX, dpiY);
            throw new PdfException(
                "Can't create output image - size is too big. Probably resolution or zoom is very high.", e);
        }
    }

    public static byte[] CopyBitmapBytes(BitmapData data)
    {
        var result = new byte[data.Stride * data.Height];
        Marshal.Copy(data.Scan0, result, 0, result.Length);
        return result;
    }

    public static ImageFormat GetImageFormat(PdfDrawFormat format)
    {
        return format switch
        {
            PdfDrawFormat.Png => ImageFormat.Png,
            PdfDrawFormat.Jpeg => ImageFormat.Jpeg,
            PdfDrawFormat.Tiff => ImageFormat.Tiff,
            _ => throw new InvalidOperationException(),
        };
    }

    /// <summary>
    /// Ownership of the stream passes to the returned CachedImage. It is disposed here only when
    /// extraction throws PdfException.
    /// </summary>
    public static CachedImage ExtractImage(ImageSource pdfImage, ImageOptions p, bool copyRawStream = false)
    {
        Stream s = pdfImage.Data.GetStream(0);

        PdfExtractedImageFormat imageFormat;

        try
        {
            imageFormat = ImageExtractor.GetImage(pdfImage, p, s, true, copyRawStream);
        }
        catch (PdfException)
        {
            s.Dispose();
            throw;
        }

        bool canDrawStream = imageFormat == PdfExtractedImageFormat.Jpeg;
        bool isRGB = PdfCommon.ToBoolean(p.GetBackColor());
        return new CachedImage(s, canDrawStream, isRGB, pdfImage.LogInternal);
    }

    public static Color GetColorWithOpacity(ColorSource? clr, int percent, ILayerFactory log)
    {
        if (clr is null)
        {
            return Color.Empty;
        }

        int opacity = 255;

        // Values from 0 to 99 are scaled, so 50 → 127. Out-of-range values are logged and treated
        // as fully opaque.
        if (percent < 100 && percent >= 0)
        {
            opacity = (int)(255 * percent / 100.0);
        }
        else if (percent != 100)
        {
            Log.Error(getLogger(log), "Incorrect opacity percent {Percent}. Should be >= 0 and <= 100.", percent);
        }

        clr.GetRgb(out byte red, out byte green, out byte blue);
        return Color.FromArgb(opacity, red, green, blue);
    }

    /// <summary>
    /// Adds one 1-pixel-high rectangle for each horizontal run of mask pixels. The mask is white
    /// (0xFF) for 8-bit images and bit 1 for 1-bit images.
    /// </summary>
    public static void AddBitmapRectangles(Bitmap bitmap, GraphicsPath path)
    {
        using var bitmapLocker = new BitmapLock(bitmap, ImageLockMode.ReadOnly);
        BitmapData data = bitmapLocker.Data;
        byte[] rawData = CopyBitmapBytes(data);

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
                if (compareWithMaskColor(data, rawData, i, j, maskColor) != 0)
                {
                    int end = j + 1;
                    while (end < data.Width)
                    {
                        if (compareWithMaskColor(data, rawData, i, end, maskColor) == 0)
                        {
                            break;
                        }

                        ++end;
                    }

                    path.AddRectangle(new Rectangle(j, i, end - j, 1));
                    // Skips past the run. The pixel at end is known not to match, and the loop's
                    // ++j steps beyond it.
                    j = end;
                }
            }
        }
    }

    public static float GetDeterminant(Matrix m)
    {
        return (m.Elements[0] * m.Elements[3]) - (m.Elements[1] * m.Elements[2]);
    }

    public static bool IsEmptySize(RectangleF rect)
    {
        return FloatComparer.AreEqual(rect.Width, 0, 1e-4f) ||
               FloatComparer.AreEqual(rect.Height, 0, 1e-4f);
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
                // In 1-bit rows the most significant bit is the leftmost pixel, so the shift is 7
                // minus the bit's column within its byte.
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

        // Only 1-bit and 8-bit indexed formats are handled.
        throw new InvalidOperationException();
    }

    private static Logger getLogger(ILayerFactory log)
    {
        return Log.GetLogger(log, "GdiUtils");
    }
}
