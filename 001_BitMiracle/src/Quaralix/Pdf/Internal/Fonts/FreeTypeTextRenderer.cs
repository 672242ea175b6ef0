/*
 * Draws a run of text with a FreeType face onto a GDI+ Graphics surface, using one of two routes.
 * When either output resolution reaches 300 dpi, the mode is anything but plain fill, or the brush
 * or pen has a pattern, every glyph outline goes into one CanvasPath. Glyphs are placed along the
 * baseline by their advances and kerning. That path is then clipped, filled, stroked or ended
 * according to the mode and passed to the output. Otherwise the glyphs are drawn directly through
 * GraphicsContext with a solid brush, and FreeType errors come out as PdfException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;

using BitMiracle.Quaralix.Pdf.Internal.Drawing;
using BitMiracle.Quaralix.Pdf.Internal.Paths;
using BitMiracle.Quaralix.Pdf.Internal.Text;
using BitMiracle.FreeType.Classic;
using BitMiracle.FreeTypeLayout;
using BitMiracle.FreeTypeLayout.Internal;

namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
    class FreeTypeTextRenderer : ITextRenderer
    {
        /// <summary>
        /// Shared by every Render call. drawOutline sets its char size and loads glyphs into it, so
        /// its glyph slot changes while a chunk renders.
        /// </summary>
        private readonly FT_Face m_face;

        public FreeTypeTextRenderer(FT_Face face)
        {
            m_face = face;
        }

        public void Render(
            GraphicsOutput output, TextChunk text, double fontSize,
            PdfTextRenderingMode mode, BrushInfoImpl brush, PenInfoImpl pen,
            LineParameters lineParams)
        {
            try
            {
                // A new FontFace wraps the stored face on each call. A null FontText means there
                // is nothing to draw, and the method returns without touching the output.
                FontFace currentFont = new FontFace(m_face);
                FontText fontText = createFontText(currentFont, text);
                if (fontText == null)
                    return;

                // Only plain filled text below 300 dpi in both directions, with no brush or pen
                // pattern, takes the direct drawing route in the else branch. Stroke, clip,
                // invisible and add-to-path modes always go through outlines.
                if (output.DpiX >= 300 || output.DpiY >= 300
                    || mode != PdfTextRenderingMode.FillText || brush.Pattern != null || pen.Pattern != null)
                {
                    // All changes below to smoothing, page unit, transform and resolution are made
                    // inside this using block, so the restorer's Dispose runs even if drawing
                    // throws.
                    using (GraphicsStateRestorer restorer = new GraphicsStateRestorer(output.Graphics))
                    {
                        output.Graphics.SmoothingMode = SmoothingMode.HighQuality;

                        // The page unit is switched to pixels first, so the line width and
                        // transform offsets are in pixels before changeResolution rescales them
                        // for the rounded dpi.
                        changePageUnit(output.Graphics, ref lineParams);
                        // The same rounded values feed changeResolution and drawOutline, so glyph
                        // sizing and the compensating scale agree.
                        int dpiX = RenderingStrategy.RoundResolution(output.DpiX);
                        int dpiY = RenderingStrategy.RoundResolution(output.DpiY);
                        changeResolution(output, dpiX, dpiY, ref lineParams);

                        drawOutline(fontText, fontSize, dpiX, dpiY, delegate(CanvasPath path)
                        {
                            // If no glyph produced an outline, nothing is painted and ProcessPath
                            // is not called.
                            if (!path.Started)
                                return;

                            // Each add-to-path mode clips with the nonzero winding rule first, and
                            // then still goes through the painting branches below.
                            if (mode == PdfTextRenderingMode.AddToPath || mode == PdfTextRenderingMode.FillAndAddToPath
                                || mode == PdfTextRenderingMode.StrokeAndAddToPath
                                || mode == PdfTextRenderingMode.FillStrokeAndAddToPath)
                            {
                                path.Clip(PdfFillMode.Winding);
                            }

                            PaintedPath paintedPath = null;
                            if (mode == PdfTextRenderingMode.FillText || mode == PdfTextRenderingMode.FillAndAddToPath)
                            {
                                paintedPath = path.Fill(PdfFillMode.Winding, brush.Color, brush.Pattern, brush.Opacity);
                            }
                            else if (mode == PdfTextRenderingMode.Stroke || mode == PdfTextRenderingMode.StrokeAndAddToPath)
                            {
                                paintedPath = path.Stroke(pen.Color, pen.Pattern, pen.Opacity, lineParams);
                            }
                            else if (mode == PdfTextRenderingMode.FillAndStroke
                                || mode == PdfTextRenderingMode.FillStrokeAndAddToPath)
                            {
                                // For fill-and-stroke, the stroke is added only at 300 dpi or
                                // more, or when the transform determinant's absolute value is at
                                // least 256. Below both thresholds the glyphs are only filled.
                                float determinant = GdiUtils.CalculateDeterminant(output.Graphics.Transform);
                                if (dpiX >= 300 || dpiY >= 300
                                    || Math.Abs(determinant) >= 256)
                                {
                                    paintedPath = path.FillAndStroke(PdfFillMode.Winding, brush.Color, brush.Pattern,
                                        brush.Opacity, pen.Color, pen.Pattern, pen.Opacity, lineParams);
                                }
                                else
                                {
                                    paintedPath = path.Fill(PdfFillMode.Winding, brush.Color, brush.Pattern,
                                        brush.Opacity);
                                }
                            }
                            else
                            {
                                // The remaining modes, Invisible and ClipText, paint nothing. End
                                // only finishes the path so that a PaintedPath can still be handed
                                // to ProcessPath.
                                Debug.Assert(mode == PdfTextRenderingMode.Invisible
                                    || mode == PdfTextRenderingMode.ClipText);
                                paintedPath = path.End();
                            }

                            output.ProcessPath(paintedPath);
                        });
                    }
                }
                else
                {
                    using (GraphicsStateRestorer restorer = new GraphicsStateRestorer(output.Graphics))
                    {
                        // The y axis is flipped for the direct draw, and the text is drawn from
                        // its baseline at the origin of the current transform.
                        output.Graphics.ScaleTransform(1, -1);
                        // Only the brush color and opacity are used, since this branch is reached
                        // only when neither brush nor pen has a pattern.
                        Color c = GdiUtils.ConvertToGdiColor(brush.Color, brush.Opacity);
                        using (SolidBrush gdiBrush = new SolidBrush(c))
                            GraphicsContext.DrawFromBaseline(fontText, fontSize, output.Graphics, 0, 0, gdiBrush);
                    }
                }
            }
            catch (FreeTypeException e)
            {
                // Only the message is carried over into the PdfException.
                throw new PdfException(e.Message);
            }
        }

        /// <summary>
        /// Named glyphs are passed through as names. Otherwise only glyphs with positive width are
        /// kept, by glyph index. Null is returned when none remain, for example a chunk whose
        /// glyphs all have zero width, and Render then returns early. The named-glyph path never
        /// returns null.
        /// </summary>
        private static FontText createFontText(FontFace font, TextChunk text)
        {
            if (text.NamedGlyphs)
                return new FontText(font, text.GetGlyphNames());

            List<int> glyphIndexes = new List<int>(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                ExtendedGlyph glyph = text.GetGlyph(i);
                if (glyph.Width > 0)
                    glyphIndexes.Add(glyph.Glyph.Index);
            }

            if (glyphIndexes.Count == 0)
                return null;

            return new FontText(font, glyphIndexes.ToArray());
        }

        /// <summary>
        /// Switches the graphics to pixel units without moving anything on the page. The line width
        /// and the transform's translation are converted to pixels, while the 2x2 linear part of
        /// the transform is kept unchanged. lineParams is passed by ref so the caller sees the
        /// converted width.
        /// </summary>
        private static void changePageUnit(Graphics graphics, ref LineParameters lineParams)
        {
            GraphicsUnitConverter c = new GraphicsUnitConverter(graphics.PageUnit, graphics.DpiX, graphics.DpiY);
            float lineWidth = (float)lineParams.LineWidth;
            // UnitsToPixels converts a pair of values, so a throwaway second value is passed
            // alongside the single width.
            float dummy = 0;
            c.UnitsToPixels(ref lineWidth, ref dummy);
            lineParams.LineWidth = lineWidth;

            float transX = graphics.Transform.OffsetX;
            float transY = graphics.Transform.OffsetY;
            c.UnitsToPixels(ref transX, ref transY);
            // Matrix.Elements holds m11, m12, m21, m22, dx, dy in that order, and only the first
            // four are reused here.
            float m11 = graphics.Transform.Elements[0];
            float m12 = graphics.Transform.Elements[1];
            float m21 = graphics.Transform.Elements[2];
            float m22 = graphics.Transform.Elements[3];
            graphics.Transform = new Matrix(m11, m12, m21, m22, transX, transY);
            graphics.PageUnit = GraphicsUnit.Pixel;
        }

        /// <summary>
        /// Applies a scale of actual dpi over rounded dpi to the output transform, so geometry
        /// built at the rounded resolution maps to the real one. UnscaleLineWidth then adjusts
        /// lineParams for the same matrix.
        /// </summary>
        private static void changeResolution(GraphicsOutput output, int newDpiX, int newDpiY, ref LineParameters lineParams)
        {
            // The division is done in floating point. For example, 600 / 300 gives 2,
            // and 299 / 300 gives about 0.997 if RoundResolution returns a higher value.
            float sx = (float)output.DpiX / newDpiX;
            float sy = (float)output.DpiY / newDpiY;
            PdfMatrix change = new PdfMatrix(sx, 0, 0, sy, 0, 0);
            output.TransformMatrix(change, true);

            lineParams.UnscaleLineWidth(change);
        }

        /// <summary>
        /// Builds a single CanvasPath for the whole text and calls pathPainter exactly once with
        /// it. For each glyph, the glyph is loaded and its outline is decomposed through an
        /// OutlineHandler offset by the pen position startX. Its last contour is then closed, and
        /// startX moves on by the advance plus any kerning with the next glyph.
        /// </summary>
        private static void drawOutline(FontText text, double fontSize, int dpiX, int dpiY, Action<CanvasPath> pathPainter)
        {
            FT_Face face = text.Face.Impl;
            // When the lowest FaceFlags bit is set, the char size is set from fontSize in 26.6
            // fixed point at the rounded resolutions. A width of 0 makes FreeType use the height
            // for both directions, and a nonzero return code is thrown as FreeTypeException.
            if ((face.FaceFlags & 1) != 0)
            {
                int rc = FT_Face.FT_Set_Char_Size(face, 0, Calc.DoubleToFixed26_6(fontSize), dpiX, dpiY);
                if (rc != 0)
                    throw new FreeTypeException(rc);
            }

            CanvasPath path = new CanvasPath(new DocumentProblems());
            bool hasKerning = face.FT_HAS_KERNING();
            double startX = 0;
            int[] indexes = text.GetGlyphIndexes();
            for (int i = 0; i < indexes.Length; i++)
            {
                int index = indexes[i];
                FT_Face.FT_Load_Glyph(face, index, 10);
                OutlineHandler handler = new OutlineHandler(path, (float)startX);

                FT_Outline_Funcs func = new FT_Outline_Funcs(
                    handler.MoveTo, handler.LineTo, handler.ConicTo, handler.CubicTo, 0, 0);
                face.Glyph.Outline.FT_Outline_Decompose(func, null);

                // The last contour of each glyph is closed here, because MoveTo only closes a
                // contour when another one starts.
                if (path.Started && !path.LastSubpathClosed)
                    path.CloseSubpath();

                // Advance and kerning are 26.6 fixed-point values with 64 units per point of the
                // path. For example, an advance of 640 plus a kerning of -64 moves startX by 576 /
                // 64 = 9. The last glyph has no successor, so it uses its plain advance.
                int advance = face.Glyph.Advance.X;
                if (i < indexes.Length - 1)
                {
                    if (hasKerning)
                    {
                        FT_Vector kerning;
                        FT_Face.FT_Get_Kerning(face, index, indexes[i + 1], (int)FT.FT_Kerning_Mode.FT_KERNING_DEFAULT, out kerning);
                        advance += kerning.X;
                    }
                }

                startX += Calc.DoubleFromFixed26_6(advance);
            }

            pathPainter(path);
        }

        /// <summary>
        /// Receives FreeType's outline callbacks for one glyph and appends them to the shared
        /// CanvasPath, shifting every x by the glyph's start position. Each callback returns 0,
        /// which tells the decomposer to continue.
        /// </summary>
        class OutlineHandler
        {
            private readonly CanvasPath m_path;
            private readonly double m_startX;

            public OutlineHandler(CanvasPath path, double startX)
            {
                m_path = path;
                m_startX = startX;
            }

            public int MoveTo(FT_Vector to26_6, object user)
            {
                // A move starts a new contour, so any contour still open is closed first.
                if (m_path.Started && !m_path.LastSubpathClosed)
                    m_path.CloseSubpath();

                m_path.MoveTo(toPoint(to26_6));
                return 0;
            }

            public int LineTo(FT_Vector to26_6, object user)
            {
                PdfPoint p = toPoint(to26_6);
                m_path.LineTo(p);
                return 0;
            }

            /// <summary>
            /// Turns FreeType's quadratic segment into a cubic Bezier. Each cubic control point
            /// lies two thirds of the way from an end point toward the quadratic control point. For
            /// example, from (0,0) with control (3,3) to (6,0), this gives c1 = (2,2) and c2 =
            /// (4,2).
            /// </summary>
            public int ConicTo(FT_Vector control26_6, FT_Vector to26_6, object user)
            {
                PdfPoint c = toPoint(control26_6);
                PdfPoint c1 = new PdfPoint();
                // The segment starts at the current subpath's end point, which the preceding
                // MoveTo or segment has set.
                PdfPoint prevEnd = m_path.CurrentSubpath.EndPoint;
                c1.X = (prevEnd.X + c.X * 2) / 3;
                c1.Y = (m_path.CurrentSubpath.EndPoint.Y + c.Y * 2) / 3;

                PdfPoint to = toPoint(to26_6);
                PdfPoint c2 = new PdfPoint();
                c2.X = (to.X + c.X * 2) / 3;
                c2.Y = (to.Y + c.Y * 2) / 3;

                m_path.Bezier(c1, c2, to);

                return 0;
            }

            public int CubicTo(FT_Vector control1_26_6, FT_Vector control2_26_6, FT_Vector to26_6, object user)
            {
                m_path.Bezier(toPoint(control1_26_6), toPoint(control2_26_6), toPoint(to26_6));
                return 0;
            }

            /// <summary>
            /// Converts 26.6 coordinates to doubles and adds the glyph's x offset. y is left as is
            /// because all glyphs share one baseline.
            /// </summary>
            private PdfPoint toPoint(FT_Vector v26_6)
            {
                return new PdfPoint(m_startX + Calc.DoubleFromFixed26_6(v26_6.X), Calc.DoubleFromFixed26_6(v26_6.Y));
            }
        }
    }
}
