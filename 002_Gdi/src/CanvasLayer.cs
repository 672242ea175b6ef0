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
        int width = m_bitmap.Width;
        int height = m_bitmap.Height;
        int[] pixels = new int[width * height];
        BitmapData data = m_bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        for (int y = 0; y < height; y++)
            Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * width, width);

        m_bitmap.UnlockBits(data);
        return pixels;
    }

    public void WritePixels(int[] pixels)
    {
        int width = m_bitmap.Width;
        int height = m_bitmap.Height;
        BitmapData data = m_bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
        for (int y = 0; y < height; y++)
            Marshal.Copy(pixels, y * width, data.Scan0 + y * data.Stride, width);

        m_bitmap.UnlockBits(data);
    }

    public void Dispose()
    {
        m_graphics.Dispose();
        m_bitmap.Dispose();
    }
}
