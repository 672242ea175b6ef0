using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

/// <summary>
/// A transparent ARGB bitmap over a rectangle of device pixels, with its Graphics.
/// </summary>
internal sealed partial class CanvasLayer : IDisposable
{
    private readonly Rectangle m_bounds;
    private readonly Bitmap m_bitmap;
    private readonly Graphics m_graphics;

    public CanvasLayer(Rectangle bounds)
    {
        m_bounds = bounds;
        m_bitmap = new Bitmap(Math.Max(1, bounds.Width), Math.Max(1, bounds.Height), PixelFormat.Format32bppArgb);
        m_graphics = Graphics.FromImage(m_bitmap);
        m_graphics.Clear(Color.Transparent);
    }

    public Rectangle Bounds
    {
        get { return m_bounds; }
    }

    public Bitmap Bitmap
    {
        get { return m_bitmap; }
    }

    public Graphics Graphics
    {
        get { return m_graphics; }
    }

    public int[] ReadPixels()
    {
        m_graphics.Flush();
        return ReadPixels(m_bitmap);
    }

    public void WritePixels(int[] pixels)
    {
        WritePixels(m_bitmap, pixels);
    }

    /// <summary>
    /// The pixels of a bitmap as ARGB values, row by row.
    /// </summary>
    public static int[] ReadPixels(Bitmap bitmap)
    {
        int width = bitmap.Width;
        int height = bitmap.Height;
        int[] pixels = new int[width * height];
        using (BitmapLock locked = new BitmapLock(bitmap, new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb))
        {
            for (int y = 0; y < height; y++)
                Marshal.Copy(locked.Data.Scan0 + y * locked.Data.Stride, pixels, y * width, width);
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
        using (BitmapLock locked = new BitmapLock(bitmap, new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb))
        {
            for (int y = 0; y < height; y++)
                Marshal.Copy(pixels, y * width, locked.Data.Scan0 + y * locked.Data.Stride, width);
        }
    }

    public void Dispose()
    {
        m_graphics.Dispose();
        m_bitmap.Dispose();
    }
}
