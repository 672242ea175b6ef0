using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Internal;
using BitMiracle.Quaralix.Pdf.Internal.Colors;
using BitMiracle.Quaralix.Pdf.Internal.Functions;
using BitMiracle.Quaralix.Pdf.Internal.Images;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Pdf.Internal.PageOperations;

using PdfGraphicsState = BitMiracle.Quaralix.Pdf.Internal.PageOperations.GraphicsState;

/// <summary>
/// The GDI+ device the content painter draws a page on. Everything is drawn in device pixels:
/// the CTM of a mark (whose page space the draw options scale to pixels) is followed by the DPI
/// scale (one unit a point) and the transform of the Graphics. The clip (CanvasClip) is kept in
/// device pixels. Marks with a blend mode, a soft mask or a stroke or even-odd clip, marks that
/// are not opaque in a knockout group, and transparency groups, are drawn on ARGB layers and
/// then composited (BlendModeBlender) onto the layer below; when the page needs that, the whole
/// page is drawn on a white layer that goes to the Graphics at the end.
/// </summary>
internal sealed partial class GdiCanvas : IDrawOutput, IDisposable
{
    private readonly IDocument m_document;
    private readonly Graphics m_graphics;
    private readonly bool m_needsBlending;
    private readonly FullGraphicsState m_savedGraphics;
    private readonly Stack<CanvasClip> m_savedClips = new Stack<CanvasClip>();
    private readonly Stack<CanvasLayer> m_layers = new Stack<CanvasLayer>();
    private readonly Dictionary<Tuple<PdfDictionaryImpl, PdfMatrix>, byte[]> m_softMasks = new Dictionary<Tuple<PdfDictionaryImpl, PdfMatrix>, byte[]>();

    private PdfMatrix m_outer = PdfMatrix.Identity;
    private Rectangle m_deviceBounds;
    private CanvasClip m_clip = new CanvasClip(new RectangleF(-1e7f, -1e7f, 2e7f, 2e7f));
    private CanvasLayer m_pageLayer;
    private DisposableDictionary<int> m_images;

    public GdiCanvas(IDocument document, Graphics g, Bitmap page, bool needsBlending)
    {
        m_document = document;
        m_graphics = g;
        m_needsBlending = needsBlending;
        m_savedGraphics = new FullGraphicsState(g, null);
    }

    public bool PaintsMarks
    {
        get { return true; }
    }

    /// <summary>
    /// Takes the Graphics as the page is to be drawn on it (its transform and visible area) and
    /// the cache that keeps the page's decoded images, by object number, until the page is drawn.
    /// </summary>
    public void PushState(DisposableDictionary<int> images)
    {
        m_images = images;

        // The page comes in pixels of the resolution of the Graphics (the draw options scale
        // it); the DPI scale applied to the Graphics takes it back to one unit a point, so a page
        // drawn on an untransformed Graphics takes as many pixels as it has points.
        using (Matrix transform = m_graphics.Transform)
            m_outer = MatrixConverter.ToPdfMatrix(transform);

        m_graphics.ResetTransform();
        m_graphics.PageUnit = GraphicsUnit.Pixel;
        RectangleF visible = m_graphics.VisibleClipBounds;
        m_deviceBounds = Rectangle.FromLTRB((int)Math.Floor(visible.Left), (int)Math.Floor(visible.Top),
            (int)Math.Ceiling(visible.Right), (int)Math.Ceiling(visible.Bottom));

        // Nothing is drawn outside what the Graphics shows.
        m_clip.Dispose();
        m_clip = new CanvasClip(visible);

        if (m_needsBlending)
        {
            m_pageLayer = new CanvasLayer(m_deviceBounds);
            m_pageLayer.ClearCanvas(Color.White);
            m_layers.Push(m_pageLayer);
        }
    }

    public void Dispose()
    {
        if (m_pageLayer != null)
        {
            // The page drawn on its layer goes to the Graphics.
            m_layers.Clear();
            m_graphics.ResetClip();
            m_graphics.ResetTransform();
            m_graphics.PageUnit = GraphicsUnit.Pixel;
            CompositingMode compositingMode = m_graphics.CompositingMode;
            m_graphics.CompositingMode = CompositingMode.SourceOver;
            m_graphics.DrawImage(m_pageLayer.Bitmap, m_deviceBounds,
                0, 0, m_deviceBounds.Width, m_deviceBounds.Height, GraphicsUnit.Pixel);
            m_graphics.CompositingMode = compositingMode;
            m_pageLayer.Dispose();
            m_pageLayer = null;
        }

        m_clip.Dispose();
        m_savedGraphics.Restore(m_graphics);
    }

    public void SaveGraphicsState()
    {
        m_savedClips.Push(m_clip.Clone());
    }

    public void RestoreGraphicsState()
    {
        m_clip.Dispose();
        m_clip = m_savedClips.Pop();
    }

    public void SaveEssentialState()
    {
        SaveGraphicsState();
    }

    public void RestoreEssentialState()
    {
        RestoreGraphicsState();
    }

    public void FillPath(PagePath path, bool evenOdd, PageOperationContext context)
    {
        PdfGraphicsState state = context.State;
        using (GraphicsPath gp = toGraphicsPath(path, evenOdd))
        using (Matrix m = MatrixConverter.ToDrawingMatrix(deviceMatrix(state.Ctm)))
        using (Brush brush = new SolidBrush(toColor(state.GetRgb(false), state.FillAlpha)))
        {
            gp.Transform(m);
            paint(context, delegate(Graphics g)
            {
                // Filled inside a clip to the path: GDI+ fills a path itself one pixel too far
                // to the right and bottom.
                m_clip.Fill(g, brush, gp);
            });
        }
    }

    public void StrokePath(PagePath path, PageOperationContext context)
    {
        PdfGraphicsState state = context.State;
        PdfMatrix device = deviceMatrix(state.Ctm);
        using (GraphicsPath gp = toGraphicsPath(path, false))
        using (Pen pen = createPen(state, device, toColor(state.GetRgb(true), state.StrokeAlpha)))
        using (Matrix m = MatrixConverter.ToDrawingMatrix(device))
        {
            paint(context, delegate(Graphics g)
            {
                using (Matrix previous = g.Transform)
                {
                    g.MultiplyTransform(m, MatrixOrder.Prepend);
                    g.DrawPath(pen, gp);
                    g.Transform = previous;
                }
            });
        }
    }

    public void ClipPath(PagePath path, bool evenOdd, bool stroke, PageOperationContext context)
    {
        PdfGraphicsState state = context.State;
        PdfMatrix device = deviceMatrix(state.Ctm);
        using (GraphicsPath gp = toGraphicsPath(path, evenOdd))
        using (Matrix m = MatrixConverter.ToDrawingMatrix(device))
        {
            if (stroke)
            {
                // The area of a stroke (GDI+ here cannot widen a path) is a mask of the stroke
                // drawn on a layer.
                using (CanvasLayer layer = new CanvasLayer(m_deviceBounds))
                using (Pen pen = createPen(state, device, Color.Black))
                {
                    prepare(layer.Canvas, layer);
                    layer.Canvas.ResetClip();
                    layer.Canvas.MultiplyTransform(m, MatrixOrder.Prepend);
                    layer.Canvas.DrawPath(pen, gp);
                    m_clip.IntersectMask(layer.ReadPixels(), m_deviceBounds);
                }

                return;
            }

            gp.Transform(m);
            if (evenOdd)
                m_clip.IntersectEvenOdd(gp, m_deviceBounds);
            else
                m_clip.Intersect(gp);
        }
    }

    public bool GetClipBounds(PdfMatrix matrix, out PdfRectangle bounds)
    {
        bounds = null;
        Rectangle visible = getVisibleRectangle();
        if (visible.Width <= 0 || visible.Height <= 0)
            return false;

        PdfMatrix inverse = deviceMatrix(matrix);
        try
        {
            inverse.Invert();
        }
        catch (InvalidOperationException)
        {
            return false;
        }

        bounds = MatrixUtils.TransformBounds(inverse, visible.X, visible.Y, visible.Width, visible.Height);
        return true;
    }

    public void PaintShading(ShadingImpl shading, PageOperationContext context)
    {
        PdfRectangle box = shading.BBox;
        if (box != null)
        {
            SaveGraphicsState();
            PagePath boxPath = new PagePath();
            boxPath.Rectangle(box.X, box.Y, box.Width, box.Height);
            ClipPath(boxPath, false, false, context);
        }

        try
        {
            Rectangle area = getVisibleRectangle();
            if (area.Width <= 0 || area.Height <= 0)
                return;

            int[] pixels = shading.Render(deviceMatrix(context.State.Ctm), area.Left, area.Top, area.Width, area.Height);
            using (Bitmap bitmap = new Bitmap(area.Width, area.Height, PixelFormat.Format32bppArgb))
            {
                CanvasLayer.WritePixels(bitmap, pixels);
                using (ImageAttributes attributes = alphaAttributes(context.State.FillAlpha))
                {
                    paint(context, delegate(Graphics g)
                    {
                        g.DrawImage(bitmap, area, 0, 0, area.Width, area.Height, GraphicsUnit.Pixel, attributes);
                    });
                }
            }
        }
        finally
        {
            if (box != null)
                RestoreGraphicsState();
        }
    }

    public void DrawImage(ImageImpl image, PageOperationContext context)
    {
        PdfGraphicsState state = context.State;
        bool shared;
        CachedImage cached = getImage(image, toColor(state.GetRgb(false), 1), out shared);
        Bitmap bitmap = cached.Bitmap;
        Bitmap scaled = null;
        using (ImageAttributes attributes = alphaAttributes(state.FillAlpha))
        {
            PdfMatrix device = deviceMatrix(state.Ctm);
            double pixelWidth = Math.Sqrt(device.M11 * device.M11 + device.M12 * device.M12) / bitmap.Width;
            double pixelHeight = Math.Sqrt(device.M21 * device.M21 + device.M22 * device.M22) / bitmap.Height;
            bool enlarged = pixelWidth >= 1 && pixelHeight >= 1;
            if (enlarged && (pixelWidth >= 2 || pixelHeight >= 2))
            {
                // Each sample becomes a block of pixels, so that the filter blurs only the
                // block edges, as sample boxes are drawn.
                bitmap = scaled = GdiImageConverter.Enlarge(bitmap, (int)Math.Ceiling(pixelWidth), (int)Math.Ceiling(pixelHeight));
            }
            else if (pixelWidth < 1 || pixelHeight < 1)
            {
                // Samples are averaged over the device pixels they fall in, as a box filter.
                int width = Math.Max(1, (int)Math.Ceiling(bitmap.Width * Math.Min(1, pixelWidth)));
                int height = Math.Max(1, (int)Math.Ceiling(bitmap.Height * Math.Min(1, pixelHeight)));
                bitmap = scaled = GdiImageConverter.Reduce(bitmap, width, height);
            }

            // The unit square, with the first image row at its top, in device pixels.
            PointF[] corners = { toPoint(device.Transform(0, 1)), toPoint(device.Transform(1, 1)), toPoint(device.Transform(0, 0)) };
            paint(context, delegate(Graphics g)
            {
                g.InterpolationMode = enlarged ? InterpolationMode.NearestNeighbor : InterpolationMode.HighQualityBilinear;
                g.DrawImage(bitmap, corners, new RectangleF(0, 0, bitmap.Width, bitmap.Height), GraphicsUnit.Pixel, attributes);
            });
        }

        if (scaled != null)
            scaled.Dispose();

        // Cached images are shared with later draws and must not be disposed here.
        if (!shared)
            cached.Dispose();
    }

    /// <summary>
    /// The decoded image: from the page cache when the image is an object of the document that
    /// was drawn before. A stencil mask is painted in the colour of the state, so it is decoded
    /// each time.
    /// </summary>
    /// <param name="shared">true if the image is part of the cache and is not to be disposed.</param>
    private CachedImage getImage(ImageImpl image, Color stencilColor, out bool shared)
    {
        int id = image.DictionaryStream.ID;
        bool cacheable = m_images != null && image.DictionaryStream.Indirect && !image.IsMask;
        CachedImage result;
        if (cacheable && m_images.TryGetItem(id, out result))
        {
            shared = true;
            return result;
        }

        result = GraphicsHelper.ExtractImage(image, stencilColor);
        if (cacheable)
            m_images.AddItem(id, result);

        shared = cacheable;
        return result;
    }

    public void BeginGroup(bool isolated, bool knockout, PageOperationContext context)
    {
        CanvasLayer group = new CanvasLayer(m_deviceBounds);
        group.Knockout = knockout;
        m_layers.Push(group);
    }

    public void EndGroup(PageOperationContext context)
    {
        using (CanvasLayer group = m_layers.Pop())
            composite(group, context, context.State.FillAlpha);
    }

    /// <summary>
    /// Runs a drawing on the Graphics of the current layer (or the page), clipped, in device
    /// pixels; with a blend mode or a soft mask, on a layer of its own that is then composited.
    /// </summary>
    private void paint(PageOperationContext context, Action<Graphics> draw)
    {
        PdfGraphicsState state = context.State;
        // In a knockout group an opaque mark is drawn over the group as it replaces it; one that
        // is not opaque is knocked out from a layer of its own.
        bool knockout = m_layers.Count != 0 && m_layers.Peek().Knockout && (state.FillAlpha < 1 || state.StrokeAlpha < 1);
        bool direct = (state.BlendMode == null || state.BlendMode == "Normal") && !state.HasSoftMask && !m_clip.HasMask && !knockout;
        if (direct)
        {
            Graphics target = currentGraphics();
            prepare(target, m_layers.Count != 0 ? m_layers.Peek() : null);
            draw(target);
            return;
        }

        Rectangle area = getVisibleRectangle();
        if (area.Width <= 0 || area.Height <= 0)
            return;

        using (CanvasLayer layer = new CanvasLayer(area))
        {
            prepare(layer.Canvas, layer);
            draw(layer.Canvas);
            if (m_clip.HasMask)
                m_clip.ApplyMask(layer);

            composite(layer, context, 1);
        }
    }

    private Graphics currentGraphics()
    {
        return m_layers.Count != 0 ? m_layers.Peek().Canvas : m_graphics;
    }

    private void prepare(Graphics g, CanvasLayer layer)
    {
        g.PageUnit = GraphicsUnit.Pixel;
        if (layer != null)
            layer.ApplyOffsetTransform();
        else
            g.ResetTransform();

        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.PixelOffsetMode = PixelOffsetMode.None;
        m_clip.Apply(g);
    }

    /// <summary>
    /// Puts a layer onto the one below (or the Graphics) with the alpha, the soft mask and the
    /// blend mode of the state.
    /// </summary>
    private void composite(CanvasLayer layer, PageOperationContext context, double alpha)
    {
        PdfGraphicsState state = context.State;
        if (state.HasSoftMask)
            applySoftMask(layer, context);

        PdfBlendMode mode = parseBlendMode(state.BlendMode);
        byte? groupAlpha = alpha < 1 ? (byte?)(byte)Math.Round(Math.Max(0, alpha) * 255) : null;
        if (m_layers.Count != 0)
        {
            CanvasLayer target = m_layers.Peek();
            clearOutsideClip(layer);
            if (target.Knockout)
            {
                knockOut(layer, target, alpha);
                return;
            }

            BlendModeBlender.BlendBitmaps(layer.Bounds.Location, layer.Bitmap, target.Bounds.Location, target.Bitmap,
                mode, layer.Bounds, groupAlpha, m_document);
            return;
        }

        // Without a layer below, the blend mode cannot be had: the layer is drawn over.
        using (ImageAttributes attributes = alphaAttributes(alpha))
        {
            prepare(m_graphics, null);
            m_graphics.DrawImage(layer.Bitmap, layer.Bounds, 0, 0, layer.Bounds.Width, layer.Bounds.Height,
                GraphicsUnit.Pixel, attributes);
        }
    }

    /// <summary>
    /// Puts a layer into a knockout group: it is composited with the group's transparent initial
    /// backdrop instead of the marks before it, so where it has its full shape it replaces the
    /// group's pixels, and at its anti-aliased edges the two mix by coverage. The shape is the
    /// alpha of the layer relative to its greatest alpha. The group's backdrop being transparent,
    /// the blend mode changes nothing.
    /// </summary>
    private static void knockOut(CanvasLayer layer, CanvasLayer target, double alpha)
    {
        int[] source = layer.ReadPixels();
        int greatest = 0;
        foreach (int pixel in source)
            greatest = Math.Max(greatest, (pixel >> 24) & 0xFF);

        if (greatest == 0)
            return;

        int[] destination = target.ReadPixels();
        Rectangle area = Rectangle.Intersect(layer.Bounds, target.Bounds);
        for (int y = area.Top; y < area.Bottom; y++)
        {
            for (int x = area.Left; x < area.Right; x++)
            {
                int s = source[(y - layer.Bounds.Top) * layer.Bounds.Width + x - layer.Bounds.Left];
                int sourceAlpha = (s >> 24) & 0xFF;
                if (sourceAlpha == 0)
                    continue;

                int i = (y - target.Bounds.Top) * target.Bounds.Width + x - target.Bounds.Left;
                int d = destination[i];
                double a = sourceAlpha / 255.0 * alpha;
                double kept = (1 - Math.Min(1, (double)sourceAlpha / greatest)) * (((d >> 24) & 0xFF) / 255.0);
                double resultAlpha = a + kept;
                int argb = 0;
                if (resultAlpha > 0)
                {
                    argb = toByte(resultAlpha) << 24;
                    for (int shift = 0; shift < 24; shift += 8)
                        argb |= toByte((a * ((s >> shift) & 0xFF) + kept * ((d >> shift) & 0xFF)) / 255 / resultAlpha) << shift;
                }

                destination[i] = argb;
            }
        }

        target.WritePixels(destination);
    }

    private void clearOutsideClip(CanvasLayer layer)
    {
        using (Region outside = new Region(layer.Bounds))
        {
            Graphics g = layer.Canvas;
            layer.ApplyOffsetTransform();
            m_clip.Apply(g);
            outside.Exclude(g.Clip);
            g.Clip = outside;
            g.CompositingMode = CompositingMode.SourceCopy;
            g.Clear(Color.Transparent);
            g.CompositingMode = CompositingMode.SourceOver;
            g.ResetClip();
        }
    }

    /// <summary>
    /// The blend mode of a /BM name; the modes the blender does not have (SoftLight and the
    /// non-separable ones) paint as Normal.
    /// </summary>
    private static PdfBlendMode parseBlendMode(string name)
    {
        PdfBlendMode mode;
        if (name != null && Enum.TryParse(name, out mode) && mode != PdfBlendMode.SoftLight)
            return mode;

        return PdfBlendMode.Normal;
    }

    /// <summary>
    /// Multiplies the alpha of the layer by the soft mask of the state: the luminosity (or the
    /// alpha) of its group drawn over the backdrop colour.
    /// </summary>
    private void applySoftMask(CanvasLayer layer, PageOperationContext context)
    {
        byte[] mask = getSoftMask(context);
        if (mask != null)
            layer.MultiplyAlpha(mask, m_deviceBounds);
    }

    /// <summary>
    /// The soft mask of the state over the device: its group drawn on a layer (over the
    /// backdrop colour for a luminosity mask), as luminosity or alpha values. A mask is made once
    /// for each mask dictionary and matrix.
    /// </summary>
    private byte[] getSoftMask(PageOperationContext context)
    {
        PdfGraphicsState state = context.State;
        PdfDictionaryImpl mask = (PdfDictionaryImpl)state.SoftMask;
        Tuple<PdfDictionaryImpl, PdfMatrix> key = Tuple.Create(mask, state.SoftMaskMatrix);
        byte[] values;
        if (m_softMasks.TryGetValue(key, out values))
            return values;

        PdfStreamImpl group = m_document.GetStream(mask["G"]);
        if (group == null)
            return null;

        PdfNameImpl type = m_document.GetName(mask["S"]);
        bool luminosity = type == null || type.Value != "Alpha";

        using (CanvasLayer maskLayer = new CanvasLayer(m_deviceBounds))
        {
            if (luminosity)
                maskLayer.ClearCanvas(backdropColor(mask, group));

            CanvasClip clip = m_clip;
            m_clip = new CanvasClip(m_deviceBounds);
            m_layers.Push(maskLayer);
            try
            {
                CanvasPainter.DrawForm(m_document, group, state.SoftMaskMatrix, this, context);
            }
            finally
            {
                m_layers.Pop();
                m_clip.Dispose();
                m_clip = clip;
            }

            int[] maskPixels = maskLayer.ReadPixels();
            values = new byte[maskPixels.Length];
            for (int i = 0; i < maskPixels.Length; i++)
            {
                int m = maskPixels[i];
                if (luminosity)
                {
                    int r = (m >> 16) & 0xFF, g = (m >> 8) & 0xFF, b = m & 0xFF;
                    values[i] = (byte)Math.Round(0.3 * r + 0.59 * g + 0.11 * b);
                }
                else
                {
                    values[i] = (byte)((m >> 24) & 0xFF);
                }
            }
        }

        applyTransfer(mask, values);
        m_softMasks[key] = values;
        return values;
    }

    /// <summary>
    /// Passes the mask values through the transfer function (/TR) of the mask, if it has one
    /// (the name Identity is none).
    /// </summary>
    private void applyTransfer(PdfDictionaryImpl mask, byte[] values)
    {
        PdfDictionaryImpl transferDictionary = m_document.GetDictionary(mask["TR"]);
        if (transferDictionary == null)
            return;

        FunctionImpl transfer = FunctionImpl.Create(transferDictionary, m_document);
        if (transfer == null || transfer.InputCount != 1 || transfer.OutputCount < 1)
            return;

        byte[] table = new byte[256];
        for (int i = 0; i < table.Length; i++)
            table[i] = (byte)toByte(transfer.Calculate(i / 255.0)[0]);

        for (int i = 0; i < values.Length; i++)
            values[i] = table[values[i]];
    }

    private Color backdropColor(PdfDictionaryImpl mask, PdfStreamImpl group)
    {
        PdfArrayImpl bc = m_document.GetArray(mask["BC"]);
        if (bc == null)
            return Color.Black;

        PdfDictionaryImpl groupDictionary = m_document.GetDictionary(group["Group"]);
        ColorSpaceImpl colorSpace = groupDictionary != null
            ? CanvasPainter.ResolveColorSpace(m_document, null, groupDictionary["CS"]) : null;
        double[] components = bc.ToDoubles(m_document);
        if (colorSpace == null || components.Length < colorSpace.ComponentCount)
            return Color.Black;

        return toColor(colorSpace.ToRgb(components), 1);
    }

    private Rectangle getVisibleRectangle()
    {
        Rectangle visible = m_deviceBounds;
        RectangleF clip = m_clip.GetBounds();
        visible.Intersect(Rectangle.FromLTRB((int)Math.Floor(Math.Max(clip.Left, -1e6f)), (int)Math.Floor(Math.Max(clip.Top, -1e6f)),
            (int)Math.Ceiling(Math.Min(clip.Right, 1e6f)), (int)Math.Ceiling(Math.Min(clip.Bottom, 1e6f))));
        return visible;
    }

    private PdfMatrix deviceMatrix(PdfMatrix ctm)
    {
        return PdfMatrix.Multiply(ctm, m_outer);
    }

    private static Color toColor(double[] rgb, double alpha)
    {
        return Color.FromArgb(toByte(alpha), toByte(rgb[0]), toByte(rgb[1]), toByte(rgb[2]));
    }

    private static int toByte(double value)
    {
        return (int)Math.Round(Math.Max(0, Math.Min(1, value)) * 255);
    }

    private static ImageAttributes alphaAttributes(double alpha)
    {
        // Edge pixels are filtered against their mirror images, not against nothing.
        ImageAttributes attributes = new ImageAttributes();
        attributes.SetWrapMode(WrapMode.TileFlipXY);
        if (alpha < 1)
        {
            ColorMatrix matrix = new ColorMatrix();
            matrix.Matrix33 = (float)Math.Max(0, alpha);
            attributes.SetColorMatrix(matrix);
        }

        return attributes;
    }

    /// <summary>
    /// A pen in user space: width, caps, joins, miter limit and dashes of the state. A line
    /// thinner than a device pixel is drawn one pixel wide.
    /// </summary>
    private static Pen createPen(PdfGraphicsState state, PdfMatrix device, Color color)
    {
        double scale = Math.Sqrt(Math.Abs(device.Determinant));
        double width = state.LineWidth;
        if (scale > 0 && width * scale < 1)
            width = 1 / scale;

        Pen pen = new Pen(color, (float)width);
        LineCap cap = state.LineCap == 1 ? LineCap.Round : (state.LineCap == 2 ? LineCap.Square : LineCap.Flat);
        pen.SetLineCap(cap, cap, state.LineCap == 1 ? DashCap.Round : DashCap.Flat);
        pen.LineJoin = state.LineJoin == 1 ? LineJoin.Round : (state.LineJoin == 2 ? LineJoin.Bevel : LineJoin.MiterClipped);
        pen.MiterLimit = (float)Math.Max(1, state.MiterLimit);

        double[] dashes = state.DashArray;
        if (dashes != null && dashes.Length != 0)
        {
            double total = 0;
            foreach (double d in dashes)
                total += d;

            if (total > 0)
            {
                // GDI+ measures dashes in line widths; an odd count repeats once more.
                int count = dashes.Length % 2 == 0 ? dashes.Length : dashes.Length * 2;
                float[] pattern = new float[count];
                for (int i = 0; i < count; i++)
                    pattern[i] = (float)Math.Max(dashes[i % dashes.Length] / width, 0.001);

                pen.DashPattern = pattern;
                pen.DashOffset = (float)(state.DashPhase / width);
            }
        }

        return pen;
    }

    private static GraphicsPath toGraphicsPath(PagePath path, bool evenOdd)
    {
        GraphicsPath gp = new GraphicsPath(evenOdd ? FillMode.Alternate : FillMode.Winding);
        List<PdfPoint> points = path.Points;
        int index = 0;
        PointF current = PointF.Empty;
        PointF start = PointF.Empty;
        bool open = false;
        foreach (PagePathSegment segment in path.Segments)
        {
            switch (segment)
            {
                case PagePathSegment.MoveTo:
                    gp.StartFigure();
                    current = toPoint(points[index++]);
                    start = current;
                    open = false;
                    break;

                case PagePathSegment.LineTo:
                    PointF to = toPoint(points[index++]);
                    gp.AddLine(current, to);
                    current = to;
                    open = true;
                    break;

                case PagePathSegment.CurveTo:
                    PointF c1 = toPoint(points[index++]);
                    PointF c2 = toPoint(points[index++]);
                    PointF end = toPoint(points[index++]);
                    gp.AddBezier(current, c1, c2, end);
                    current = end;
                    open = true;
                    break;

                case PagePathSegment.Close:
                    if (open)
                        gp.CloseFigure();

                    // A segment after the close starts at the start of the closed subpath.
                    gp.StartFigure();
                    current = start;
                    open = false;
                    break;
            }
        }

        return gp;
    }

    private static PointF toPoint(PdfPoint point)
    {
        return new PointF((float)point.X, (float)point.Y);
    }
}
