using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

using BitMiracle.Quaralix.Pdf.Internal.Images;

/// <summary>
/// A transparent ARGB bitmap over a rectangle of device pixels, with its Graphics. The bitmap
/// has 72 dpi, so the offset of the layer, the top left of the rectangle, is in pixels.
/// </summary>
internal sealed partial class CanvasLayer : LayerGraphics, IDisposable
{
    private const double Dpi = 72;

    private readonly Rectangle m_bounds;
    private readonly Bitmap m_bitmap;

    public CanvasLayer(Rectangle bounds)
        : this(bounds, GraphicsHelper.CreateBitmap(new Size(Math.Max(1, bounds.Width), Math.Max(1, bounds.Height)), Dpi, Dpi, null))
    {
    }

    private CanvasLayer(Rectangle bounds, Bitmap bitmap)
        : base(Graphics.FromImage(bitmap), bounds.Location, bounds.Location)
    {
        m_bounds = bounds;
        m_bitmap = bitmap;
        ClearCanvas();
    }

    public Rectangle Bounds
    {
        get { return m_bounds; }
    }

    public Bitmap Bitmap
    {
        get { return m_bitmap; }
    }

    /// <summary>
    /// True for the layer of a knockout group, whose marks replace what the group has under them.
    /// </summary>
    public bool Knockout { get; set; }

    public int[] ReadPixels()
    {
        Canvas.Flush();
        return ReadPixels(m_bitmap);
    }

    public void WritePixels(int[] pixels)
    {
        WritePixels(m_bitmap, pixels);
    }

    /// <summary>
    /// Multiplies the alpha of the layer by a byte mask over a device rectangle; pixels outside
    /// the rectangle become transparent.
    /// </summary>
    public void MultiplyAlpha(byte[] mask, Rectangle maskBounds)
    {
        int[] pixels = ReadPixels();
        for (int y = 0; y < m_bounds.Height; y++)
        {
            int maskY = m_bounds.Top + y - maskBounds.Top;
            for (int x = 0; x < m_bounds.Width; x++)
            {
                int maskX = m_bounds.Left + x - maskBounds.Left;
                int value = maskX >= 0 && maskY >= 0 && maskX < maskBounds.Width && maskY < maskBounds.Height
                    ? mask[maskY * maskBounds.Width + maskX] : 0;
                int i = y * m_bounds.Width + x;
                int alpha = ByteMath.MultiplyByte((pixels[i] >> 24) & 0xFF, value);
                pixels[i] = (pixels[i] & 0x00FFFFFF) | (alpha << 24);
            }
        }

        WritePixels(pixels);
    }

    /// <summary>
    /// The pixels of a bitmap as ARGB values, row by row.
    /// </summary>
    public static int[] ReadPixels(Bitmap bitmap)
    {
        int width = bitmap.Width;
        int height = bitmap.Height;
        int[] pixels = new int[width * height];
        using (BitmapLocker locked = new BitmapLocker(bitmap, new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb))
        {
            for (int y = 0; y < height; y++)
                Marshal.Copy(locked.ImageData.Scan0 + y * locked.ImageData.Stride, pixels, y * width, width);
        }

        return pixels;
    }

    /// <summary>
    /// Sets the pixels of a bitmap from ARGB values, row by row.
    /// </summary>
    public static void WritePixels(Bitmap bitmap, int[] pixels)
    {
        int width = bitmap.Width;
        int height = bitmap.Height;
        using (BitmapLocker locked = new BitmapLocker(bitmap, new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb))
        {
            for (int y = 0; y < height; y++)
                Marshal.Copy(pixels, y * width, locked.ImageData.Scan0 + y * locked.ImageData.Stride, width);
        }
    }

    public void Dispose()
    {
        Canvas.Dispose();
        m_bitmap.Dispose();
    }
}
