/*
 * Draws text through the glyph rasterizer. DrawText may first scale the transform when the font
 * asks for it, then moves the page to pixel units and scales to an image grid whose sides are
 * multiples of 72. It rasterises the glyphs and builds a fill, stroke, fill-and-stroke or empty
 * path according to the rendering mode. A path without a clip mode is drawn directly; otherwise it
 * is painted and also appended in device coordinates to the caller's clipPath.
 */
using System;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Internal.Drawing;

internal static class TextDrawer
{
    public static void DrawText(
        GdiCanvas canvas,
        GlyphFont font,
        double fontSize,
        PdfTextRenderingMode mode,
        TextStyle fillStyle,
        StrokeStyle strokeStyle,
        TextMatrix textMatrix,
        GraphicsPath clipPath,
        bool antialias,
        ILayerFactory log)
    {
        GraphicsState2 state = canvas.PageInfo;
        float[] elements = state.Transform.Elements;
        // The scale comes from the linear part of the transform only; translation is left out.
        double scale = MatrixMath.GetScale(new double[] { elements[0], elements[1], elements[2], elements[3] });
        bool scaled = font.NeedsScaling(fontSize, scale);
        // When scaling is needed the state is saved, the scale is applied to both canvas and text
        // matrix, and the font size becomes the scale; the finally block restores the state only
        // in this case.
        if (scaled)
        {
            canvas.SaveState();
            PdfMatrix scaleMatrix = GlyphRasterizer.CreateScaleMatrix(scale);
            canvas.ApplyTransform(scaleMatrix, true);
            textMatrix.Multiply(scaleMatrix);
            fontSize = scale;
        }

        try
        {
            // Single-bit-per-pixel text gets no smoothing; every other hint uses high-quality
            // smoothing.
            if (state.TextRenderingHint == TextRenderingHint.SingleBitPerPixel)
            {
                state.SmoothingMode = SmoothingMode.None;
            }
            else
            {
                state.SmoothingMode = SmoothingMode.HighQuality;
            }

            // Must precede scaleToImage: it converts the offsets using the old page unit and only
            // then switches PageUnit to Pixel.
            convertToPixels(state, ref textMatrix);

            int width = GraphicsHelper.RoundUpToInch(canvas.Width);
            int height = GraphicsHelper.RoundUpToInch(canvas.Height);
            scaleToImage(canvas, width, height, ref textMatrix);

            var renderState = new TextRenderState(log);
            GlyphRasterizer.Rasterize(renderState, font, fontSize, width, height, default(PdfMatrix?), antialias);
            if (!renderState.HasGlyphs)
            {
                // Returning here still runs the finally block.
                return;
            }

            float determinant = GraphicsHelper.GetDeterminant(state.Transform);
            // A rounded side of at least 300 pixels counts as high resolution, which together with
            // the determinant decides whether fill-and-stroke text gets its stroke.
            bool highResolution = width >= 300 || height >= 300;
            PdfPathData path = createPath(renderState, determinant, mode, fillStyle, strokeStyle, textMatrix, highResolution);
            if (!path.ClipMode.HasValue)
            {
                canvas.DrawPath(path, true);
                return;
            }

            using (var glyphPath = new GraphicsPath())
            {
                // The outline is built with the current transform, painted, then moved into device
                // space so clipPath collects it in device coordinates; false keeps it from
                // connecting to earlier figures.
                PathConverter.AddPathToGraphics(path, glyphPath, state.Transform);
                canvas.PaintPath(path, glyphPath);
                glyphPath.Transform(state.Transform);
                clipPath.FillMode = path.ClipMode.Value;
                clipPath.AddPath(glyphPath, false);
                glyphPath.Reset();
            }
        }
        finally
        {
            if (scaled)
            {
                canvas.RestoreState();
            }
        }
    }

    private static void convertToPixels(GraphicsState2 state, ref TextMatrix textMatrix)
    {
        var converter = new GraphicsUnitConverter(state.PageUnit, state.DpiX, state.DpiY);
        // Only the x factor applies to the line width; the y slot is a throwaway.
        float lineWidth = (float)textMatrix.LineWidth;
        float unused = 0f;
        converter.UnitsToPixels(ref lineWidth, ref unused);
        textMatrix.LineWidth = lineWidth;

        Matrix transform = state.Transform;
        float offsetX = transform.OffsetX;
        float offsetY = transform.OffsetY;
        converter.UnitsToPixels(ref offsetX, ref offsetY);

        // The linear part a to d is kept as is; only the offsets become pixels.
        float a = transform.Elements[0];
        float b = transform.Elements[1];
        float c = transform.Elements[2];
        float d = transform.Elements[3];
        state.Transform = new Matrix(a, b, c, d, offsetX, offsetY);
        state.PageUnit = System.Drawing.GraphicsUnit.Pixel;
    }

    private static void scaleToImage(GdiCanvas canvas, int width, int height, ref TextMatrix textMatrix)
    {
        // Example: a canvas 100 wide with a width of 144 gives scaleX ≈ 0.694, mapping the larger
        // grid back onto the canvas.
        float scaleX = canvas.Width / width;
        float scaleY = canvas.Height / height;
        var scale = new PdfMatrix(scaleX, 0, 0, scaleY, 0, 0);
        canvas.ApplyTransform(scale, true);
        textMatrix.Multiply(scale);
    }

    private static PdfPathData createPath(
        TextRenderState state,
        double determinant,
        PdfTextRenderingMode mode,
        TextStyle fillStyle,
        StrokeStyle strokeStyle,
        TextMatrix textMatrix,
        bool highResolution)
    {
        // The add-to-path modes mark the state with an Alternate clip mode before any path is
        // created.
        if (mode == PdfTextRenderingMode.AddToPath
            || mode == PdfTextRenderingMode.FillAndAddToPath
            || mode == PdfTextRenderingMode.StrokeAndAddToPath
            || mode == PdfTextRenderingMode.FillStrokeAndAddToPath)
        {
            state.SetClipMode(PdfFillMode.Alternate);
        }

        if (mode == PdfTextRenderingMode.Fill || mode == PdfTextRenderingMode.FillAndAddToPath)
        {
            return state.CreateFillPath(PdfFillMode.Alternate, fillStyle.Color, fillStyle.Pattern, fillStyle.Opacity, -1);
        }

        if (mode == PdfTextRenderingMode.Stroke || mode == PdfTextRenderingMode.StrokeAndAddToPath)
        {
            return state.CreateStrokePath(strokeStyle.Color, strokeStyle.Width, strokeStyle.Opacity, textMatrix, -1);
        }

        if (mode == PdfTextRenderingMode.FillAndStroke || mode == PdfTextRenderingMode.FillStrokeAndAddToPath)
        {
            // At low resolution with a determinant under 256 in size, fill-and-stroke text falls
            // back to a fill path without the stroke.
            if (highResolution || Math.Abs(determinant) >= 256)
            {
                return state.CreateFillStrokePath(
                    PdfFillMode.Alternate,
                    fillStyle.Color,
                    fillStyle.Pattern,
                    fillStyle.Opacity,
                    strokeStyle.Color,
                    strokeStyle.Width,
                    strokeStyle.Opacity,
                    textMatrix,
                    -1);
            }

            return state.CreateFillPath(PdfFillMode.Alternate, fillStyle.Color, fillStyle.Pattern, fillStyle.Opacity, -1);
        }

        // Every other mode, including plain AddToPath, gets an empty path, which still carries any
        // clip mode set above.
        return state.CreateEmptyPath(-1);
    }
}
