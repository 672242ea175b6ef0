using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

using BitMiracle.Quaralix.Pdf.Internal;

/// <summary>
/// The clip of the canvas in device pixels: a rectangle, and a region for the clip paths that
/// are not axis-aligned rectangles (null when there were none). Keeping rectangles apart lets a
/// fill be clipped to its own path alone, which GDI+ draws anti-aliased and exactly; a region
/// made of several paths is drawn aliased.
/// </summary>
internal sealed partial class CanvasClip : IDisposable
{
    private static readonly LogWrapper Log = new LogWrapper("GraphicsOutput");

    private RectangleF m_rectangle;
    private Region m_region;
    private byte[] m_mask;
    private Rectangle m_maskBounds;

    public CanvasClip(RectangleF rectangle)
    {
        m_rectangle = rectangle;
    }

    public CanvasClip Clone()
    {
        CanvasClip copy = new CanvasClip(m_rectangle);
        if (m_region != null)
            copy.m_region = m_region.Clone();

        // A mask is replaced, never changed in place, so copies share it.
        copy.m_mask = m_mask;
        copy.m_maskBounds = m_maskBounds;
        return copy;
    }

    /// <summary>
    /// True when the clip has a coverage mask (the area of a stroke or of an even-odd path),
    /// which only a layer can apply.
    /// </summary>
    public bool HasMask
    {
        get { return m_mask != null; }
    }

    /// <summary>
    /// Intersects the clip with the alpha of ARGB pixels over the device rectangle.
    /// </summary>
    public void IntersectMask(int[] pixels, Rectangle bounds)
    {
        byte[] mask = new byte[pixels.Length];
        for (int i = 0; i < pixels.Length; i++)
        {
            int alpha = (pixels[i] >> 24) & 0xFF;
            mask[i] = (byte)(m_mask != null ? ByteMath.MultiplyByte(alpha, m_mask[i]) : alpha);
        }

        m_mask = mask;
        m_maskBounds = bounds;

        // Nothing outside the covered pixels gets through.
        int left = int.MaxValue, top = int.MaxValue, right = int.MinValue, bottom = int.MinValue;
        for (int i = 0; i < mask.Length; i++)
        {
            if (mask[i] == 0)
                continue;

            int x = i % bounds.Width, y = i / bounds.Width;
            left = Math.Min(left, x);
            right = Math.Max(right, x);
            top = Math.Min(top, y);
            bottom = Math.Max(bottom, y);
        }

        if (left > right)
            m_rectangle = RectangleF.Empty;
        else
            m_rectangle.Intersect(RectangleF.FromLTRB(bounds.Left + left, bounds.Top + top, bounds.Left + right + 1, bounds.Top + bottom + 1));
    }

    /// <summary>
    /// Multiplies the alpha of a layer by the mask.
    /// </summary>
    public void ApplyMask(CanvasLayer layer)
    {
        if (m_mask != null)
            layer.MultiplyAlpha(m_mask, m_maskBounds);
    }

    /// <summary>
    /// The bounds of what the clip lets through.
    /// </summary>
    public RectangleF GetBounds()
    {
        RectangleF bounds = m_rectangle;
        if (m_region != null)
        {
            using (Bitmap unit = new Bitmap(1, 1))
            using (Graphics measure = Graphics.FromImage(unit))
                bounds.Intersect(m_region.GetBounds(measure));
        }

        return bounds;
    }

    /// <summary>
    /// Intersects the clip with a path in device pixels.
    /// </summary>
    public void Intersect(GraphicsPath path)
    {
        RectangleF rectangle;
        if (isRectangle(path, out rectangle))
        {
            m_rectangle.Intersect(rectangle);
            return;
        }

        try
        {
            if (m_region == null)
                m_region = new Region(path);
            else
                m_region.Intersect(path);
        }
        catch (OutOfMemoryException)
        {
            // A region too big for GDI+ to combine: the bounds of the path clip instead.
            Log.Warn("Clip path too complex; its bounds are used");
            m_rectangle.Intersect(path.GetBounds());
        }
    }

    /// <summary>
    /// Intersects the clip with a path in device pixels by the even-odd rule. GDI+ here takes
    /// clip regions by the non-zero rule, so a path that is not a rectangle is filled (which
    /// keeps its fill mode) into a mask over the device rectangle.
    /// </summary>
    public void IntersectEvenOdd(GraphicsPath path, Rectangle bounds)
    {
        RectangleF rectangle;
        if (isRectangle(path, out rectangle))
        {
            m_rectangle.Intersect(rectangle);
            return;
        }

        using (Bitmap bitmap = new Bitmap(Math.Max(1, bounds.Width), Math.Max(1, bounds.Height), PixelFormat.Format32bppArgb))
        {
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.PageUnit = GraphicsUnit.Pixel;
                g.TranslateTransform(-bounds.Left, -bounds.Top);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.PixelOffsetMode = PixelOffsetMode.None;
                g.FillPath(Brushes.Black, path);
            }

            // GDI+ fills a path one pixel too far to the right and bottom: each pixel keeps the
            // least coverage of itself and its right, lower and lower right neighbours.
            int[] pixels = CanvasLayer.ReadPixels(bitmap);
            int width = bitmap.Width, height = bitmap.Height;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int i = y * width + x;
                    int right = x + 1 < width ? 1 : 0;
                    int below = y + 1 < height ? width : 0;
                    int coverage = Math.Min(Math.Min(alpha(pixels[i]), alpha(pixels[i + right])),
                        Math.Min(alpha(pixels[i + below]), alpha(pixels[i + below + right])));
                    pixels[i] = coverage << 24;
                }
            }

            IntersectMask(pixels, bounds);
        }
    }

    /// <summary>
    /// Sets the clip of the Graphics (in its current transform, device pixels).
    /// </summary>
    public void Apply(Graphics g)
    {
        g.SetClip(m_rectangle);
        if (m_region != null)
            g.SetClip(m_region, CombineMode.Intersect);
    }

    /// <summary>
    /// Fills a path with the brush inside the clip.
    /// </summary>
    public void Fill(Graphics g, Brush brush, GraphicsPath path)
    {
        RectangleF area = path.GetBounds();
        area.Inflate(1, 1);
        area.Intersect(m_rectangle);
        if (area.Width <= 0 || area.Height <= 0)
            return;

        if (path.FillMode == FillMode.Alternate)
        {
            // A clip path takes no even-odd rule here: the path is filled itself.
            Apply(g);
            g.FillPath(brush, path);
            return;
        }

        if (m_region != null)
        {
            g.Clip = m_region;
            g.SetClip(path, CombineMode.Intersect);
        }
        else
        {
            g.SetClip(path, CombineMode.Replace);
        }

        g.FillRectangle(brush, area);
    }

    public void Dispose()
    {
        if (m_region != null)
        {
            m_region.Dispose();
            m_region = null;
        }
    }

    private static int alpha(int argb)
    {
        return (argb >> 24) & 0xFF;
    }

    private static bool isRectangle(GraphicsPath path, out RectangleF rectangle)
    {
        rectangle = RectangleF.Empty;
        if (path.PointCount < 4 || path.PointCount > 5)
            return false;

        PointF[] points = path.PathPoints;
        byte[] types = path.PathTypes;
        for (int i = 1; i < types.Length; i++)
        {
            if ((types[i] & 0x7) != 1)
                return false;
        }

        if (points.Length == 5 && (points[4].X != points[0].X || points[4].Y != points[0].Y))
            return false;

        for (int i = 0; i < 4; i++)
        {
            PointF a = points[i];
            PointF b = points[(i + 1) % 4];
            if (a.X != b.X && a.Y != b.Y)
                return false;
        }

        rectangle = path.GetBounds();
        return true;
    }
}
