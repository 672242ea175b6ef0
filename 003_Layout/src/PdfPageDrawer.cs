/*
 * Draws layout output onto the pages of a PdfDocument through the canvas of the current page.
 * Translate, Rotate and Scale only build up pendingTransform, which is pushed to the canvas just
 * before the next drawing call. BeginPage selects the page at pageIndex, reusing an existing page
 * or adding one, and NextPage only advances the index, so BeginPage must follow it. Internal links
 * are stored per page index and turned into action areas by ResolveLinks, once all named
 * destinations have been recorded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Layout;

internal class PdfPageDrawer : LayoutStyle
{
    private readonly PdfDocument document;
    private readonly PdfMissingGlyphMapper glyphMapper;
    /// <summary>
    /// Internal links keyed by page index, kept until ResolveLinks because their target may be
    /// declared on a later page.
    /// </summary>
    private readonly Dictionary<int, List<PendingLink>> pendingLinks = new Dictionary<int, List<PendingLink>>();
    /// <summary>
    /// Destination name to go-to action; a repeated name replaces the earlier action.
    /// </summary>
    private readonly Dictionary<string, PdfGoToAction> namedDestinations = new Dictionary<string, PdfGoToAction>();
    private PdfCanvas canvas;
    /// <summary>
    /// Transform not yet applied to the canvas; GetTransform folds it in so link areas and
    /// destinations match what would be drawn.
    /// </summary>
    private PdfMatrix pendingTransform;
    private int pageIndex;
    /// <summary>
    /// Requires the document to already have at least one page, because the first page's canvas is
    /// taken before any BeginPage call.
    /// </summary>
    public PdfPageDrawer(PdfDocument document, PdfMissingGlyphMapper mapper)
    {
        this.document = document;
        glyphMapper = mapper;

        canvas = document.Pages[0].Canvas;
        pendingTransform = PdfMatrix.Identity;
    }

    /// <summary>
    /// Resetting to zero lets a new layout pass reuse the existing pages, since BeginPage only adds
    /// pages past PageCount.
    /// </summary>
    public void ResetPageIndex()
    {
        pageIndex = 0;
    }

    /// <summary>
    /// Throws LayoutException on the first name with no recorded destination, and the dictionaries
    /// are then not cleared.
    /// </summary>
    public void ResolveLinks()
    {
        foreach (var entry in pendingLinks)
        {
            PdfPage page = document.Pages[entry.Key];
            foreach (var link in entry.Value)
            {
                string name = link.Target;
                PdfGoToAction? action;
                if (!namedDestinations.TryGetValue(name, out action))
                    throw new LayoutException(Guard.FormatMissingAnchor(name));

                page.AddActionArea(link.Area, action);
            }
        }

        // Clearing both collections keeps links and destinations from leaking into a later layout
        // pass.
        pendingLinks.Clear();
        namedDestinations.Clear();
    }

    public void BeginPage(PdfSize size)
    {
        PdfPage page;
        if (pageIndex < document.PageCount)
            page = document.Pages[pageIndex];
        else
            page = document.AddPage();

        page.Width = size.Width;
        page.Height = size.Height;
        canvas = page.Canvas;
        // Unapplied transforms from the previous page are discarded here.
        pendingTransform = PdfMatrix.Identity;
    }

    public void NextPage()
    {
        ++pageIndex;
    }

    public void Translate(double x, double y)
    {
        AppendTransform(1, 0, 0, 1, x, y);
    }

    public void Rotate(double angle)
    {
        // Degrees to radians; for 90, s is 1 and c is about 0, giving the matrix (0, 1, -1, 0).
        double a = (Math.PI * angle) / 180;
        double s = Math.Sin(a);
        double c = Math.Cos(a);

        AppendTransform(c, s, -s, c, 0, 0);
    }

    public void Scale(double cx, double cy)
    {
        AppendTransform(cx, 0, 0, cy, 0, 0);
    }

    public void DrawLine(
        PdfPoint @from,
        PdfPoint to,
        double width,
        PdfColor color,
        int opacity,
        PdfDashPattern dashPattern)
    {
        // Returning before ApplyPendingTransform leaves the pending transform in place for the
        // next draw.
        if (opacity == 0)
            return;

        ApplyPendingTransform();
        // Saving state keeps the pen changes from reaching later drawing calls.
        canvas.SaveState();

        PdfPen pen = canvas.Pen;
        pen.Width = width;
        pen.Color = color;
        pen.Opacity = opacity;
        pen.DashPattern = dashPattern;
        canvas.CurrentPosition = from;
        canvas.DrawLineTo(to);

        canvas.RestoreState();
    }

    public void StrokeRectangle(PdfRectangle rc, double width, PdfColor color, int opacity)
    {
        // Rectangles thinner than 0.001 in either direction are skipped without applying the
        // pending transform.
        if (rc.Width < 0.001 || rc.Height < 0.001)
            return;

        if (opacity == 0)
            return;

        ApplyPendingTransform();
        canvas.SaveState();

        PdfPen pen = canvas.Pen;
        pen.Width = width;
        pen.Color = color;
        pen.Opacity = opacity;
        canvas.DrawRectangle(rc, 0, PdfDrawMode.Stroke);

        canvas.RestoreState();
    }

    public void FillRectangle(PdfRectangle rc, PdfColor color, int opacity)
    {
        if (rc.Width < 0.001 || rc.Height < 0.001)
            return;

        if (opacity == 0)
            return;

        ApplyPendingTransform();

        // The brush color and opacity are restored by hand instead of through SaveState, so the
        // applied transform stays on the canvas.
        PdfBrush brush = canvas.Brush;
        PdfColor oldColor = brush.Color;
        int oldOpacity = brush.Opacity;
        brush.Color = color;
        brush.Opacity = opacity;

        canvas.DrawRectangle(rc, 0, PdfDrawMode.Fill);

        brush.Color = oldColor;
        brush.Opacity = oldOpacity;
    }

    public void DrawText(StyledTextRun text)
    {
        if (text.IsEmpty())
            return;

        ApplyPendingTransform();
        canvas.SaveState();

        canvas.Brush.Color = text.Color;
        canvas.Brush.Opacity = text.Opacity;
        canvas.FontSize = text.FontSize;
        canvas.Font = text.Font;

        // Shifts the drawing down by the font's top side bearing scaled to fontSize, so each
        // string is placed relative to text.Origin.
        double y = GetBaselineOffset(canvas.Font, canvas.FontSize);
        canvas.TranslateTransform(0, -y);

        PdfStringDrawingOptions options = new PdfStringDrawingOptions()
        {
            MissingGlyphHandler = glyphMapper
        };

        PdfPoint p = text.Origin;
        // Each fragment is drawn at the origin's X plus its own offset, on the same Y.
        foreach (var line in text.EnumerateRuns())
        {
            string s = line.Item1;
            double offset = line.Item2;
            canvas.TextPosition = new PdfPoint(p.X + offset, p.Y);
            canvas.DrawString(s, options);
        }

        canvas.RestoreState();
    }

    public void DrawImage(PdfImage image, PdfPoint location, PdfSize size)
    {
        ApplyPendingTransform();
        canvas.DrawImage(image, location.X, location.Y, size.Width, size.Height, 0);
    }

    public void AddHyperlink(Uri destination, PdfSize size)
    {
        // The page must already exist, which BeginPage ensures for the current index.
        PdfPage page = document.Pages[pageIndex];

        PdfRectangle rc = GetLinkArea(size);
        page.AddHyperlink(rc, destination);
    }

    /// <summary>
    /// The area is computed now from the current transform, while the target is only resolved
    /// later.
    /// </summary>
    public void AddPendingLink(string destination, PdfSize size)
    {
        PendingLink link = new PendingLink(GetLinkArea(size), destination);

        List<PendingLink>? links;
        if (pendingLinks.TryGetValue(pageIndex, out links))
        {
            links.Add(link);
            return;
        }

        pendingLinks[pageIndex] = new List<PendingLink>() { link };
    }

    public void AddNamedDestination(string destination)
    {
        // The destination uses only the vertical offset of the full transform, including any
        // pending part.
        var m = GetTransform();
        double y = m.OffsetY;
        PdfGoToAction action = document.CreateGoToPageAction(pageIndex, y);
        namedDestinations[destination] = action;
    }

    /// <summary>
    /// The callback draws with the pending transform applied, and its state changes are undone
    /// afterwards.
    /// </summary>
    public void Draw(Action<PdfCanvas> render)
    {
        ApplyPendingTransform();

        canvas.SaveState();
        render(canvas);
        canvas.RestoreState();
    }

    private static double GetBaselineOffset(PdfFont font, double fontSize)
    {
        double res = font.TopSideBearing * font.TransformationMatrix.M22 * fontSize;
        return res;
    }

    private PdfRectangle GetLinkArea(PdfSize size)
    {
        PdfMatrix m = GetTransform();
        // Maps the size vector through the linear part of the transform; with no canvas transform
        // and after Rotate(90), width becomes -size.Height and height becomes size.Width.
        double width = m.M11 * size.Width + m.M21 * size.Height;
        double height = m.M12 * size.Width + m.M22 * size.Height;
        return new PdfRectangle(m.OffsetX, m.OffsetY, width, height);
    }

    [SuppressMessage("Design", "CA1024:Use properties where appropriate")]
    private PdfMatrix GetTransform()
    {
        // Combines the pending transform with the canvas transform without applying it, so calling
        // this has no side effects.
        PdfMatrix transform = pendingTransform * canvas.TransformationMatrix;

        return transform;
    }

    private void AppendTransform(double m11, double m12, double m21, double m22, double offsetX, double offsetY)
    {
        PdfMatrix current = new PdfMatrix(m11, m12, m21, m22, offsetX, offsetY);
        // Each new transform is multiplied on the left of those already accumulated.
        pendingTransform = current * pendingTransform;
    }

    private void ApplyPendingTransform()
    {
        // Resetting to identity afterwards keeps the same transform from being applied twice.
        canvas.Transform(pendingTransform);
        pendingTransform = PdfMatrix.Identity;
    }

    private class PendingLink
    {
        private readonly PdfRectangle area;
        private readonly string target;

        public PendingLink(PdfRectangle rc, string destination)
        {
            area = rc;
            target = destination;
        }

        public PdfRectangle Area
        {
            get { return area; }
        }

        public string Target
        {
            get { return target; }
        }
    }
}
