/*
 * An off-screen bitmap that serves as a drawing layer. Create2 sizes a bitmap from a PDF
 * rectangle, keeping it at least 1x1, and wraps a Graphics canvas around it. Content leaves the
 * layer through CopyTo (a plain draw onto another layer's canvas), BlendTo2 (using the options'
 * blend mode and alpha) or BlendWithMode (an explicit mode limited to the canvas clip), while
 * DrawMask blends a mask into this bitmap. Dispose releases both the bitmap and its canvas.
 * CODE_ANALYSIS is defined so the SuppressMessage attribute below is kept in the compiled output.
 */
#define CODE_ANALYSIS

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Diagnostics.CodeAnalysis;
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Gdi;

#pragma warning disable 1591

[SuppressMessage("Major Code Smell", "S3881:\"IDisposable\" should be implemented correctly")]
internal class BitmapGraphicsLayer : LayerGraphics, IBlendTarget, IDisposable
{
    private BitmapGraphicsLayer(Bitmap b, Graphics g, PointF offset, PointF originalOffset, LayerOptions pdfGs,
        ILayerFactory doc) : base(g, offset, originalOffset)
    {
        m_bitmap = b;
        m_pdfGs = pdfGs;
        m_resources = doc;
    }

    private readonly Bitmap m_bitmap;
    private readonly LayerOptions m_pdfGs;
    private readonly ILayerFactory m_resources;

    public Bitmap Bitmap
    {
        get
        {
            return m_bitmap;
        }
    }

    public Size Size
    {
        get
        {
            return m_bitmap.Size;
        }
    }

    public LayerData Data
    {
        get
        {
            // Yields null when the layer was created without options.
            return PdfGs?.SoftMask;
        }
    }

    private LayerOptions PdfGs
    {
        get
        {
            return m_pdfGs;
        }
    }

    private Logger Logger
    {
        get
        {
            return GetLogger(m_resources);
        }
    }

    public static BitmapGraphicsLayer Create2(PdfRectangle box, double xResolution, double yResolution,
        ILayerFactory doc, LayerGraphics t = null, LayerOptions pdfGs = null)
    {
        Log.TraceInfoDedent(GetLogger(doc), () => string.Format("Create({0}, {1}, {2})", box, xResolution, yResolution));

        // Two offsets are kept: the raw box location and a working offset. With box at (10,20) and
        // a parent layer whose Origin is (5,5), Offset becomes (15,25) while the original offset
        // stays (10,20).
        PointF origOffset = box.Location.ToPointF();

        PointF newOffset = origOffset;
        if (t != null)
            newOffset += new SizeF(t.Origin);

        Size size = box.Size.ToSize();

        // GDI+ gives an exception if one tries to create a zero-size bitmap
        if (size.Width < 1)
            size.Width = 1;

        if (size.Height < 1)
            size.Height = 1;

        Bitmap bitmap = GraphicsHelper.CreateBitmap(size, xResolution, yResolution, doc);
        Graphics g = Graphics.FromImage(bitmap);
        return new BitmapGraphicsLayer(bitmap, g, newOffset, origOffset, pdfGs, doc);
    }

    public void Dispose()
    {
        m_bitmap.Dispose();
        Canvas.Dispose();
    }

    public void CopyTo(LayerGraphics gl)
    {
        Log.TraceInfoDedent(Logger, () =>
            string.Format("CopyToGraphics(src = {{{0},{1}}}, dest = {{{2}}})",
                Offset, Size, gl.Offset));

        Graphics g = gl.Canvas;
        // Saving the state before ResetCanvas and restoring it afterwards hands the destination
        // canvas back with its own transform and clip unchanged.
        GraphicsState gs = g.Save();
        LayerGraphics.ResetCanvas(g);

        g.DrawImage(m_bitmap, Offset.X, Offset.Y, m_bitmap.Width, m_bitmap.Height);
        g.Restore(gs);
    }

    public void BlendTo2(IBlendTarget dest)
    {
        Log.TraceInfoDedent(Logger, () =>
            string.Format("BlendTo(src = {{{0},{1}}}, dest = {{{2}}})",
                Offset, Size, dest.Translation));

        // The offset is rounded to whole pixels, so (10.6,3.2) becomes (11,3), and the blended
        // rectangle covers this bitmap's full size at that point.
        Point position = Point.Round(Offset);
        PdfBlendMode pdfBlendMode = PdfGs.BlendMode;
        Rectangle r = new Rectangle(position, Size);
        // Opacity is scaled to a byte with truncation, so 0.5 becomes 127 rather than 128.
        byte alpha = (byte)(PdfGs.Alpha * 255);
        BlendModeBlender.BlendBitmaps(position, m_bitmap, Point.Empty, dest.Bitmap, pdfBlendMode, r, alpha, m_resources);
    }

    public void BlendWithMode(IBlendTarget dest, PdfBlendMode pdfBlendMode)
    {
        Log.TraceInfoDedent(Logger, () =>
            string.Format("BlendTo(src = {{{0},{1}}}, dest = {{{2}}}, blend mode = {3})",
                Offset, Size, dest.Translation, pdfBlendMode));

        // Here the offset comes from the destination's location, and the blended area is limited
        // to this canvas's clip bounds; no constant alpha is passed.
        Point translation = Point.Round(dest.Location);
        Rectangle visually = GetClipBounds();
        BlendModeBlender.BlendBitmaps(Point.Empty, m_bitmap, translation, dest.Bitmap, pdfBlendMode, visually, null, m_resources);
    }

    public void DrawMask(Bitmap mask, Rectangle visually)
    {
        Log.TraceInfoDedent(Logger, () =>
            string.Format("BlendTo(mask = {0}, dest = {{{1},{2}}})", mask.Size, Offset,
                Size));

        BlendModeBlender.BlendNormal(mask, Point.Round(Origin), m_bitmap, visually);
    }

    private static Logger GetLogger(ILayerFactory doc)
    {
        return Log.GetLogger(doc, "BitmapGraphicsLayer");
    }

    private Rectangle GetClipBounds()
    {
        // The transform is captured first and put back in finally, so reading clip bounds in reset
        // coordinates never leaves the canvas altered, even on an exception.
        Matrix transform = Canvas.Transform;
        try
        {
            LayerGraphics.ResetCanvas(Canvas);

            var gdiRect = Canvas.ClipBounds;
            // The int casts truncate, so a clip of width 2.7 yields 2.
            return new Rectangle((int) gdiRect.X, (int) gdiRect.Y, (int) gdiRect.Width, (int) gdiRect.Height);
        }
        finally
        {
            Canvas.Transform = transform;
        }
    }
}
