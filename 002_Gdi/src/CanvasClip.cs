using System;
using System.Drawing;
using System.Drawing.Drawing2D;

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

    public CanvasClip(RectangleF rectangle)
    {
        m_rectangle = rectangle;
    }

    public RectangleF Rectangle
    {
        get { return m_rectangle; }
    }

    public CanvasClip Clone()
    {
        CanvasClip copy = new CanvasClip(m_rectangle);
        if (m_region != null)
            copy.m_region = m_region.Clone();

        return copy;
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
