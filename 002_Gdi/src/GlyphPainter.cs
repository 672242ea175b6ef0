/*
 * Rasterises glyphs and paints them as coverage bitmaps onto a canvas. DrawGlyphs flips the y axis
 * and switches the Graphics to pixel units with an identity transform, keeping the text placement
 * in a separate Matrix. Each glyph the font marks as embedded becomes an antialiased bitmap,
 * painted row by row as one-pixel-high rectangles. Their alpha is the glyph coverage times the
 * text colour's alpha, and one shared brush is recoloured for every run.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Internal.Drawing;

internal static partial class GlyphPainter
{
    private const int Zero = 0;

    private const int GgoGrayScale = 3;

    public static void DrawGlyphs(
        GdiCanvas c,
        GlyphFont font,
        double ctm,
        TextStyle style,
        bool antialiase,
        ILayerFactory log)
    {
        GraphicsState2 g = c.PageInfo;
        // The flip is applied to g.Transform before GetConvertedRenderingMatrix reads it, so the
        // returned matrix carries it.
        g.ScaleTransform(1f, -1f);
        g.SmoothingMode = SmoothingMode.None;

        using Matrix convertedRenderingMatrix = GetConvertedRenderingMatrix(g);

        int imageWidth = (int)c.Width;
        int imageHeight = (int)c.Height;

        // If the glyph size is very small it is possible to override image size
        // to draw correct results
        if (ctm < 3)
        {
            // Example: a 100 by 50 canvas becomes 144 by 72, and the matrix gets a prepended scale
            // of 100/144 ≈ 0.69 and 50/72 ≈ 0.69, so glyphs are rasterised on the larger grid but
            // land at canvas size.
            imageWidth = GraphicsHelper.RoundUpToInch(c.Width);
            imageHeight = GraphicsHelper.RoundUpToInch(c.Height);

            float resX = c.Width / imageWidth;
            float resY = c.Height / imageHeight;
            convertedRenderingMatrix.Scale(resX, resY, MatrixOrder.Prepend);
        }

        PointF origin = new PointF(convertedRenderingMatrix.OffsetX, convertedRenderingMatrix.OffsetY);
        Color fontColor = GraphicsHelper.GetColorWithOpacity(style.Color, style.Opacity, log);
        SolidBrush brush = new SolidBrush(fontColor);
        try
        {
            double alpha = fontColor.A / 255.0;

            IEnumerable<Glyph> glyphRuns = GetGlyphRuns(
                font,
                ctm,
                imageWidth,
                imageHeight,
                convertedRenderingMatrix,
                antialiase);
            // i counts every glyph, drawn or not, so it stays aligned with the index
            // IsEmbeddedInternal expects.
            int i = 0;
            foreach (Glyph glyphRun in glyphRuns)
            {
                if (font.AlwaysEmbed || font.IsEmbeddedInternal(i) != 0)
                {
                    drawGlyph(glyphRun, origin, g, brush, alpha);
                }

                ++i;
            }
        }
        finally
        {
            if (brush is not null)
            {
                brush.Dispose();
            }
        }
    }

    private static Matrix GetConvertedRenderingMatrix(GraphicsState2 g)
    {
        // outline glyphs are corrupted if we pass not default PageUnit to GetGlyphOutline.
        // dx/dy arguments doesn't work for outline fonts (selected by default on some systems) too.
        // so save text rendering matrix and doesn't pass dx/dy arguments.

        var converter = new GraphicsUnitConverter(g.PageUnit, g.DpiX, g.DpiY);
        float offsetX = g.Transform.OffsetX;
        float offsetY = g.Transform.OffsetY;
        converter.UnitsToPixels(ref offsetX, ref offsetY);

        float[] m = g.Transform.Elements;
        float a = m[0];
        float b = m[1];
        float c = m[2];
        float d = m[3];

        // PageUnit and Transform are replaced only after the old transform was read and its
        // offsets converted with the old unit; the linear part a to d is carried over without
        // conversion.
        g.PageUnit = GraphicsUnit.Pixel;
        g.Transform = new Matrix();

        return new Matrix(a, b, c, d, offsetX, offsetY);
    }

    private static GlyphTransform scaleMatrix(Matrix m, int scaleX, int scaleY)
    {
        using Matrix clone = m.Clone();

        float sx = (float)MathUtils.GetScale(scaleX);
        float sy = (float)MathUtils.GetScale(scaleY);
        clone.Scale(sx, sy);

        // The off-diagonal elements are swapped and negated as they are packed into fixed point,
        // in the order element 0, -element 2, -element 1, element 3.
        return new GlyphTransform(
            MathUtils.ToFixed(clone.Elements[0]),
            -MathUtils.ToFixed(clone.Elements[2]),
            -MathUtils.ToFixed(clone.Elements[1]),
            MathUtils.ToFixed(clone.Elements[3]));
    }

    private static Glyph getGlyphRun(GdiFontDescr font, int glyphIndex)
    {
        int errorCode = font.LoadGlyph(glyphIndex, 1);
        if (errorCode != 0)
        {
            // A glyph that fails to load falls back to glyph 0, so recursion is at most one level
            // deep; only a failing glyph 0 or a failing GetGlyph throws.
            if (glyphIndex == 0)
            {
                throw new PdfException($"Unable to load glyph {glyphIndex} for font {font.FaceName} (error code = {errorCode}).");
            }

            return getGlyphRun(font, 0);
        }

        errorCode = Glyph.GetGlyph(font.OutlineTextMetric, out Glyph result);
        if (errorCode != 0)
        {
            throw new PdfException($"Unable to get glyph {glyphIndex} for font {font.FaceName} (error code = {errorCode})");
        }

        return result;
    }

    private static NativeGlyphMetrics getGlyphMetrics(
        GdiFontDescr font,
        int glyphIndex,
        int gdiOptions)
    {
        GdiFontDescr.GetGlyphOutline(font, glyphIndex, gdiOptions, 2, out NativeGlyphMetrics? result);
        return (NativeGlyphMetrics)result!;
    }

    private static void drawGlyph(
        Glyph glyphRun,
        PointF origin,
        GraphicsState2 g,
        SolidBrush brush,
        double alpha)
    {
        GlyphMetrics? metrics = Glyph.GetBitmap(glyphRun, GlyphMetricsFlags.Antialiased, default(NativeGlyphMetrics?), true);
        // Empty bitmaps, as for a space, are skipped without painting.
        if (metrics is null || metrics.Bitmap.Width <= 0 || metrics.Bitmap.Height <= 0)
        {
            return;
        }

        float x = origin.X + metrics.X;
        float y = origin.Y - metrics.Y;
        DrawGlyphBitmap(metrics.Bitmap, g, x, y, brush, alpha);
    }

    private static void DrawGlyphBitmap(
        GlyphBitmapData bitmap,
        GraphicsState2 g,
        float x,
        float y,
        SolidBrush brush,
        double alpha)
    {
        var data = bitmap.GetData();

        for (int i = 0; i < bitmap.Height; ++i)
        {
            DrawGlyphRow(
                i,
                bitmap.Width,
                data,
                g,
                x,
                y,
                brush,
                alpha);
        }
    }

    private static void DrawGlyphRow(
        int row,
        int width,
        byte[] data,
        GraphicsState2 g,
        float x,
        float y,
        SolidBrush brush,
        double alpha)
    {
        float pointY = row + y;
        int startPoint = 0;

        // Consecutive equal coverage bytes in a row are merged into one rectangle one pixel high.
        // Example: the row [0,0,200,200,200,0] gives widths 2, 3 and 1 starting at columns 0, 2
        // and 5. The first pass compares the first byte with itself and so never emits.
        int index = row * width;
        byte color = data[index];
        for (int column = 0; column < width; ++column)
        {
            byte newColor = data[index++];
            if (newColor != color)
            {
                SetBrushColor(brush, color, alpha);
                g.FillRectangle(brush, startPoint + x, pointY, column - startPoint, 1);

                color = newColor;
                startPoint = column;
            }
        }

        // The last run never meets a change of value inside the loop, so it is flushed here.
        if (width > 0)
        {
            SetBrushColor(brush, color, alpha);
            g.FillRectangle(brush, startPoint + x, pointY, width - startPoint, 1);
        }
    }

    private static void SetBrushColor(SolidBrush brush, byte color, double alpha)
    {
        // Coverage 0 to 255 is scaled by the colour's alpha fraction and truncated, so 200 with
        // alpha 0.5 gives 100; the brush's RGB stays as it was.
        int modifiedAlphaColor = (int)(color * alpha);
        brush.Color = Color.FromArgb(modifiedAlphaColor, brush.Color.R, brush.Color.G, brush.Color.B);
    }
}
