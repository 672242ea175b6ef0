/*
 * Converts PDF path data into a GDI+ GraphicsPath by walking each figure and appending its
 * segments in order. Each PDF figure begins a new GraphicsPath figure, so move segments need no
 * output of their own. Rectangles are the only segments that use the inverted current
 * transformation matrix. Rectangles with negative size, or whose width or height scaled by that
 * matrix is under 1, are traced as explicit lines instead of being added with AddRectangle.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Gdi;

internal static class PdfPathDataExtensions
{
    public static void AddPathToGraphics(
        this PdfPathData pathData, GraphicsPath result, Matrix currentTransformationMatrixInverted)
    {
        for (int i = 0; i < pathData.FigureCount; i++)
        {
            // Starting a new figure here keeps the segments of separate subpaths from being joined
            // to one another.
            result.StartFigure();
            var currentSubpath = pathData.GetFigure(i);
            for (int j = 0; j < currentSubpath.SegmentCount; j++)
            {
                var currentPathSegment = currentSubpath.GetSegment(j);
                Prepare(currentPathSegment, result, currentTransformationMatrixInverted);
            }
        }
    }

    private static void Prepare(
        PathSegment pathSegment, GraphicsPath path, Matrix currentTransformationMatrixInverted)
    {
        switch (pathSegment.Type)
        {
            case PdfPathSegmentType.Bezier:
                PrepareBezier((PdfBezierSegment)pathSegment, path);
                break;
            case PdfPathSegmentType.CloseSubpath:
                PrepareCloseSubpath(path);
                break;
            case PdfPathSegmentType.Line:
                PrepareLine((PdfLineSegment)pathSegment, path);
                break;
            case PdfPathSegmentType.Move:
                PrepareMove();
                break;
            case PdfPathSegmentType.Rectangle:
                PrepareRectangle((PdfRectangleSegment)pathSegment, path, currentTransformationMatrixInverted);
                break;
        }
    }

    private static void PrepareBezier(PdfBezierSegment pathSegment, GraphicsPath path)
    {
        path.AddBezier(
            pathSegment.P1.ToPointF(),
            pathSegment.P2.ToPointF(),
            pathSegment.P3.ToPointF(),
            pathSegment.P4.ToPointF());
    }

    private static void PrepareCloseSubpath(GraphicsPath path)
    {
        path.CloseFigure();
    }

    private static void PrepareLine(PdfLineSegment pathSegment, GraphicsPath path)
    {
        path.AddLine(
            pathSegment.From.ToPointF(),
            pathSegment.To.ToPointF());
    }

    /// <summary>
    /// Nothing to add: the figure was already started in AddPathToGraphics, and the next segment
    /// supplies its own start point.
    /// </summary>
    private static void PrepareMove()
    {
    }

    private static void PrepareRectangle(
        PdfRectangleSegment pathSegment, GraphicsPath path, Matrix currentTransformationMatrixInverted)
    {
        var rect = pathSegment.Value.ToRectangleF();
        // A rectangle with zero width or height adds nothing to the path.
        if (FloatComparer.AreEqual(rect.Width, 0))
            return;
        if (FloatComparer.AreEqual(rect.Height, 0))
            return;

        if (IsTooSkew(currentTransformationMatrixInverted, ref rect))
        {
            // The polyline starts and ends at Location and follows the signed width and height, so
            // a rectangle with negative size keeps its corners in the order the data gives.
            path.AddLines(new PointF[]
            {
                rect.Location,
                new PointF(rect.X + rect.Width, rect.Y),
                new PointF(rect.X + rect.Width, rect.Y + rect.Height),
                new PointF(rect.X, rect.Y + rect.Height),
                rect.Location
            });

            return;
        }

        path.AddRectangle(rect);
    }

    private static bool IsTooSkew(Matrix m, ref RectangleF rect)
    {
        if (rect.Width < 0 || rect.Height < 0)
            return true;

        // Elements[0] and Elements[3] are the matrix's M11 and M22. With M11 = 2, a width of 0.4
        // gives 0.8, which is under 1, so the rectangle is drawn as lines; a zero scale skips the
        // test.
        float horizontalScale = m.Elements[0];
        if (!FloatComparer.AreEqual(horizontalScale, 0) && Math.Abs(rect.Width * horizontalScale) < 1)
            return true;

        float verticalScale = m.Elements[3];
        if (!FloatComparer.AreEqual(verticalScale, 0) && Math.Abs(rect.Height * verticalScale) < 1)
            return true;

        return false;
    }
}
