/*
 * Draws the chunks of text objects onto a GdiCanvas, choosing for each chunk between a Type 3
 * renderer, a fast glyph painter and the general TextDrawer. Each text object is drawn inside its
 * own SaveState/RestoreState pair. A single GraphicsPath, shared across all the objects, is handed
 * to TextDrawer. Only after the last object is restored is whatever that path gathered intersected
 * into the canvas clip; the path is then emptied.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

using BitMiracle.Quaralix.Pdf;

internal sealed partial class TextObjectRenderer
{
    public TextObjectRenderer(ImageSource source)
    {
        _source = source;
        _fontCache = new GlyphFontCache(source.FontSettings);
    }

    public void RenderTextObjects(IEnumerable<TextObjectData> textObjects, GdiCanvas canvas)
    {
        using (var clipPath = new GraphicsPath())
        {
            foreach (TextObjectData textObject in textObjects)
            {
                canvas.Surface.SaveState();
                try
                {
                    foreach (TextChunk chunk in textObject.Chunks)
                    {
                        RenderChunk(canvas, chunk, textObject.TextMatrix, textObject.Style, textObject.Paint,
                            textObject.Options.PaintGlyphs, clipPath);
                    }
                }
                finally
                {
                    canvas.Surface.RestoreState();
                }
            }

            ApplyClipPath(canvas, clipPath);
        }
    }

    private static void ApplyClipPath(GdiCanvas canvas, GraphicsPath clipPath)
    {
        // An empty path means nothing was added for clipping, and intersecting with it would clip
        // everything away, so the clip is left alone.
        if (clipPath.PointCount == 0)
            return;

        using (new GraphicsStateScope(canvas, false))
        {
            // The identity transform and pixel units make the path's coordinates read as device
            // pixels when the clip is set.
            canvas.Surface.SetTransform(null);
            canvas.Surface.PageUnit = GraphicsUnit.Pixel;
            canvas.Surface.SetClip(clipPath, CombineMode.Intersect);
        }

        clipPath.Reset();
    }

    private static bool CanUseGlyphPainter(
        GdiCanvas canvas, GlyphFont font, PdfTextRenderingMode mode, TextStyle style, TextPaint paint)
    {
        TextRenderingHint hint = canvas.Surface.TextRenderingHint;
        // The glyph painter is used only below 300 dpi on both axes, for plain fills without
        // patterns, outlines or colour glyphs; at 300 dpi or more, TextDrawer is used instead.
        return canvas.DpiX < 300f
            && canvas.DpiY < 300f
            && mode == PdfTextRenderingMode.Fill
            && hint != TextRenderingHint.SingleBitPerPixel
            && style.Pattern is null
            && paint.Pattern is null
            && !font.RequiresOutlines
            && !font.Source.HasColorGlyphs();
    }

    private static bool IsChunkVisible(TextChunk chunk, GdiCanvas canvas)
    {
        using (new GraphicsStateScope(canvas, false))
        {
            FontData font = chunk.Font;
            canvas.ApplyTransform(font.FontMatrix, true);

            double bottom = font.BoundingBox.Bottom;
            double height = font.BoundingBox.Height;
            // The width is in glyph space: the glyph advances plus word spacing for each space and
            // character spacing between glyphs. With an advance of 2500, one space at 200, and
            // five glyphs at 100 spacing, the width is 2500 + 200 + 400 = 3100.
            double width = chunk.Glyphs.Width
                + TextMetrics.ToGlyphSpace(font, chunk.State.WordSpacing) * chunk.Glyphs.SpaceCount
                + TextMetrics.ToGlyphSpace(font, chunk.State.CharSpacing) * (chunk.Glyphs.Count - 1);

            var glyphBounds = new RectangleF(0f, (float)bottom, (float)width, (float)height);
            RectangleF clipBounds = canvas.Surface.VisibleClipBounds;
            // The clip bounds are read under the font matrix just applied, so both rectangles are
            // in the same space.
            return clipBounds.IntersectsWith(glyphBounds);
        }
    }

    private void RenderChunk(GdiCanvas canvas, TextChunk chunk, TextMatrix textMatrix, TextStyle style,
        TextPaint paint, bool paintGlyphs, GraphicsPath clipPath)
    {
        PdfTextRenderingMode mode = chunk.State.RenderingMode;
        if (mode == PdfTextRenderingMode.NeitherFillNorStroke)
            return;

        // A zero font size or zero horizontal scaling collapses every glyph, so nothing is drawn.
        if (FloatComparer.AreEqual(chunk.State.FontSize, 0d))
            return;

        if (FloatComparer.AreEqual(chunk.State.HorizontalScaling, 0d))
            return;

        if (!paintGlyphs)
        {
            // When glyphs are not to be painted, modes ordered at or before NeitherFillNorStroke
            // are dropped, and every other mode is forced to AddToPath.
            if (mode <= PdfTextRenderingMode.NeitherFillNorStroke)
                return;

            mode = PdfTextRenderingMode.AddToPath;
        }

        using (new GraphicsStateScope(canvas, false))
        {
            // textMatrix receives the matrix before the origin shift below, so TextDrawer gets the
            // unshifted matrix.
            PdfMatrix matrix = TextMetrics.GetStateMatrix(chunk.State) * chunk.Matrix;
            textMatrix.SetMatrix(matrix);

            FontData font = chunk.Font;
            if (!font.IsVertical)
            {
                double dx, dy;
                TextMetrics.GetOrigin(chunk.Glyphs, font, 1d, out dx, out dy);
                // Pre-multiplying by a translation of (-dx, -dy) offsets glyph space by the origin
                // that GetOrigin reports.
                matrix = new PdfMatrix(1d, 0d, 0d, 1d, -dx, -dy) * matrix;
            }

            canvas.ApplyTransform(matrix, true);
            if (canvas.CheckVisibility && !IsChunkVisible(chunk, canvas))
                return;

            // Type 3 fonts are handed off before the empty-glyph check, so their renderer runs
            // even for a chunk with no glyphs.
            if (font.Format == PdfFontFormat.Type3)
            {
                new Type3GlyphRenderer((Type3FontData)font).Render(_source, canvas, chunk.Glyphs, style, paint);
                return;
            }

            if (chunk.Glyphs.Count == 0)
                return;

            ILayerFactory layerFactory = _source.NativeDocument;
            GlyphFont glyphFont = _fontCache.GetFont(chunk, layerFactory);
            if (CanUseGlyphPainter(canvas, glyphFont, mode, style, paint))
            {
                GlyphPainter.DrawGlyphs(canvas, glyphFont, 1d, style, font.IsVertical, layerFactory);
                return;
            }

            TextDrawer.DrawText(canvas, glyphFont, 1d, mode, style, paint, textMatrix, clipPath, font.IsVertical, layerFactory);
        }
    }
}
