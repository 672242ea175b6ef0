/*
 * Paints PDF text. runText keeps the text matrices and the text state of the graphics state, and
 * showString turns each decoded string into positioned glyphs. For each glyph a render matrix is
 * built from the font size, horizontal scaling, rise and glyph offset, then composed with the text
 * matrix. FreeType outlines, scaled from font units, are gathered into one path per string, while
 * Type 3 glyphs run their procedures as nested content streams. After each glyph the text matrix
 * advances, to the right or, for vertical fonts, down by the /DW2 advance. The gathered path is
 * filled and/or stroked by the rendering mode, and modes 4 to 7 also add it to a text clip that ET
 * applies.
 */
using System;
using System.Collections.Generic;

using BitMiracle.FreeType.Classic;
using BitMiracle.Quaralix.Pdf.Internal.Fonts;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Pdf.Internal.Text;
using BitMiracle.Quaralix.Pdf.Internal.Fonts.Simple;

namespace BitMiracle.Quaralix.Pdf.Internal.PageOperations
{
    /// <summary>
    /// The text operators: text state, positioning and showing. Glyphs are painted as paths
    /// made from the FreeType outlines of the font (Type 3 glyphs run their procedures), with
    /// the fill, stroke and clip of the rendering mode.
    /// </summary>
    internal static partial class CanvasPainter
    {
        /// <summary>
        /// Applies one text operator; operators not in the switch change nothing. BT resets both
        /// text matrices to identity and drops any text clip collected so far.
        /// </summary>
        private static void runText(IDocument document, ResourceDictionary resources,
            PageOperation operation, IDrawOutput output, PageOperationContext context)
        {
            GraphicsState state = context.State;
            double[] n;
            switch (operation.Operator)
            {
                case "BT":
                    context.TextMatrix = PdfMatrix.Identity;
                    context.TextLineMatrix = PdfMatrix.Identity;
                    context.TextClip = null;
                    break;

                case "ET":
                    // Clip modes in showString only collect outlines into TextClip; they take
                    // effect here, when the text object ends. Clearing it afterwards keeps a
                    // second ET from applying it again.
                    if (context.TextClip != null)
                    {
                        output.ClipPath(context.TextClip, false, false, context);
                        context.TextClip = null;
                    }

                    break;

                case "Tc":
                    setNumber(operation, v => state.CharSpacing = v);
                    break;

                case "Tw":
                    setNumber(operation, v => state.WordSpacing = v);
                    break;

                case "Tz":
                    setNumber(operation, v => state.HorizontalScaling = v);
                    break;

                case "TL":
                    setNumber(operation, v => state.Leading = v);
                    break;

                case "Tr":
                    // The mode is truncated to an int. showString reads 0-2 and 4-6 as fill/stroke
                    // choices, 3 as invisible and 4 or more as adding to the clip.
                    setNumber(operation, v => state.RenderingMode = (int)v);
                    break;

                case "Ts":
                    setNumber(operation, v => state.Rise = v);
                    break;

                case "Tf":
                    PdfNameImpl fontName = operation.GetName(0);
                    PdfNumberImpl size = operation.GetNumber(1);
                    // Size and font are set independently, so a missing size keeps the old size. A
                    // missing name or no resources keeps the old font; otherwise whatever getFont
                    // returns, including null, replaces it, and with a null font later strings
                    // show nothing.
                    if (size != null)
                        state.FontSize = size.RealValue;

                    if (fontName != null && resources != null)
                        state.Font = getFont(document, resources.GetFont(document, fontName.Value));
                    break;

                case "Td":
                    if ((n = operation.GetNumbers(0, 2)) != null)
                        moveLine(context, n[0], n[1]);
                    break;

                case "TD":
                    if ((n = operation.GetNumbers(0, 2)) != null)
                    {
                        // TD also sets leading to the negated vertical offset, so a following T*
                        // repeats the same step: TD 0 -14 gives leading 14, and T* then moves by 0
                        // -14.
                        state.Leading = -n[1];
                        moveLine(context, n[0], n[1]);
                    }

                    break;

                case "Tm":
                    if ((n = operation.GetNumbers(0, 6)) != null)
                    {
                        context.TextMatrix = new PdfMatrix(n[0], n[1], n[2], n[3], n[4], n[5]);
                        // Tm replaces both matrices outright instead of composing with the current
                        // ones.
                        context.TextLineMatrix = context.TextMatrix;
                    }

                    break;

                case "T*":
                    // T* is a Td of 0 and minus the leading, which moves one line down when the
                    // leading is positive.
                    moveLine(context, 0, -state.Leading);
                    break;

                case "Tj":
                    showString(document, resources, operation.GetOperand(0) as PdfStringImpl, output, context);
                    break;

                case "'":
                    moveLine(context, 0, -state.Leading);
                    showString(document, resources, operation.GetOperand(0) as PdfStringImpl, output, context);
                    break;

                case "\"":
                    // The spacings are set only when both numbers can be read, but the line moves
                    // either way. The string is shown only when a third operand exists.
                    if ((n = operation.GetNumbers(0, 2)) != null)
                    {
                        state.WordSpacing = n[0];
                        state.CharSpacing = n[1];
                    }

                    moveLine(context, 0, -state.Leading);
                    if (operation.OperandCount > 2)
                        showString(document, resources, operation.GetOperand(2) as PdfStringImpl, output, context);
                    break;

                case "TJ":
                    PdfArrayImpl array = operation.OperandCount > 0 ? operation.GetOperand(0) as PdfArrayImpl : null;
                    if (array == null)
                        break;

                    // TJ strings are shown in order, and the numbers between them shift the
                    // position by thousandths of the font size. For horizontal text, adjustment
                    // 250 at size 12 and scaling 100 gives tx = -250/1000*12*100/100 = -3, which
                    // moves the next glyph 3 units left.
                    for (int i = 0; i < array.Count; i++)
                    {
                        PdfNumberImpl adjustment = array[i] as PdfNumberImpl;
                        if (adjustment != null && state.Font != null && state.Font.IsVertical)
                        {
                            // Vertical fonts apply the shift along y, without horizontal scaling.
                            // Adjustment 500 at size 10 gives ty = -5.
                            double ty = -adjustment.RealValue / 1000 * state.FontSize;
                            context.TextMatrix = PdfMatrix.Multiply(new PdfMatrix(1, 0, 0, 1, 0, ty), context.TextMatrix);
                        }
                        else if (adjustment != null)
                        {
                            double tx = -adjustment.RealValue / 1000 * state.FontSize * state.HorizontalScaling / 100;
                            context.TextMatrix = PdfMatrix.Multiply(new PdfMatrix(1, 0, 0, 1, tx, 0), context.TextMatrix);
                        }
                        else
                        {
                            // An element that is neither a number nor a string reaches showString
                            // as null and is ignored there.
                            showString(document, resources, array[i] as PdfStringImpl, output, context);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Registers the dictionary with the document's fonts manager and returns the font's
        /// dictionary view. Returns null when there is no dictionary or the manager returns no
        /// font.
        /// </summary>
        private static FontDictionary getFont(IDocument document, PdfDictionaryImpl fontDictionary)
        {
            if (fontDictionary == null)
                return null;

            FontImpl font = document.GetFontsManager().AddFont(fontDictionary);
            return font != null ? font.GetFontDictionary(fontDictionary) : null;
        }

        /// <summary>
        /// The vertical metrics of a font that writes vertically, in thousandths of the font size:
        /// the height of the vertical origin above the glyph origin and the vertical advance, from
        /// the descendant font's /DW2 (880 and -1000 when it has none).
        /// </summary>
        private static double[] getVerticalMetrics(IDocument document, FontDictionary font)
        {
            Type0FontDictionary type0 = font as Type0FontDictionary;
            PdfDictionaryImpl descendant = type0 != null ? type0.DescendantFont : null;
            PdfArrayImpl dw2 = descendant != null ? document.GetArray(descendant["DW2"]) : null;
            // /DW2 is used only when it has exactly two entries; any other length falls back to
            // the defaults.
            if (dw2 != null && dw2.Count == 2)
                return dw2.ToDoubles(document);

            return new double[] { 880, -1000 };
        }

        private static void moveLine(PageOperationContext context, double tx, double ty)
        {
            // The translation is pre-multiplied, so the offset applies in the current line's
            // space. The text matrix then restarts at the new line, which drops any advance made
            // by glyphs shown since the last line start.
            context.TextLineMatrix = PdfMatrix.Multiply(new PdfMatrix(1, 0, 0, 1, tx, ty), context.TextLineMatrix);
            context.TextMatrix = context.TextLineMatrix;
        }

        private static void showString(IDocument document, ResourceDictionary resources, PdfStringImpl text,
            IDrawOutput output, PageOperationContext context)
        {
            GraphicsState state = context.State;
            FontDictionary font = state.Font;
            // With no string or no current font, nothing is drawn and the text matrix does not
            // advance.
            if (text == null || font == null)
                return;

            TextChunk chunk = font.PdfStringToText(text);
            // Tz is in percent: 100 leaves text unscaled, and 50 halves glyph widths, advances and
            // TJ shifts.
            double scale = state.HorizontalScaling / 100;
            int mode = state.RenderingMode;
            Type3FontDictionary type3 = font as Type3FontDictionary;
            FT_Face face = null;
            if (type3 == null)
            {
                // If the FreeType face cannot be loaded, the failure is logged and face stays
                // null. Glyphs are then not drawn, but they still advance the text matrix.
                try
                {
                    face = font.Face;
                }
                catch (FreeTypeException e)
                {
                    Log.Warn(string.Format("Font {0} cannot be read: {1}", font.BaseFont, e.Message));
                }
            }

            PagePath glyphs = new PagePath();
            // The /DW2 metrics are read once per string and shared by every glyph.
            double[] vertical = font.IsVertical ? getVerticalMetrics(document, font) : null;

            for (int i = 0; i < chunk.Length; i++)
            {
                ExtendedGlyph glyph = chunk.GetGlyph(i);
                double offsetX = glyph.OffsetX;
                double offsetY = glyph.OffsetY;
                if (vertical != null)
                {
                    // The text position is the vertical origin, half the width right of and
                    // the height of /DW2 above the glyph's origin.
                    offsetX -= glyph.Width / 2;
                    offsetY -= vertical[0];
                }

                // Scales glyph space by the font size (x also by Tz) and shifts it by the glyph
                // offset in thousandths plus the rise, before the text matrix applies. For
                // example, size 10, scaling 100, zero offsets and rise 2 give [10 0 0 10 0 2].
                PdfMatrix renderMatrix = PdfMatrix.Multiply(
                    new PdfMatrix(state.FontSize * scale, 0, 0, state.FontSize,
                        offsetX / 1000 * state.FontSize * scale, state.Rise + offsetY / 1000 * state.FontSize),
                    context.TextMatrix);

                // Mode 3 (invisible) and hidden optional content draw nothing, but both still
                // advance the position below.
                if (!context.IsHidden && mode != 3)
                {
                    if (type3 != null)
                        paintType3Glyph(document, resources, type3, glyph, renderMatrix, output, context);
                    else if (face != null)
                        addGlyphOutline(face, glyph, renderMatrix, glyphs, context);
                }

                if (vertical != null)
                {
                    // The /DW2 advance is negative, so it moves down: -1000 at size 12 gives -12,
                    // plus char spacing and, for spaces, word spacing. The continue skips the
                    // horizontal advance.
                    double down = vertical[1] / 1000 * state.FontSize + state.CharSpacing + (glyph.IsSpace ? state.WordSpacing : 0);
                    context.TextMatrix = PdfMatrix.Multiply(new PdfMatrix(1, 0, 0, 1, 0, down), context.TextMatrix);
                    continue;
                }

                // Width 500, size 12, Tc 0, a non-space glyph and Tz 100 give 500/1000*12 = 6.
                // Word spacing is added only for glyphs flagged as spaces, and the whole sum is
                // scaled by Tz.
                double advance = (glyph.Width / 1000 * state.FontSize + state.CharSpacing
                    + (glyph.IsSpace ? state.WordSpacing : 0)) * scale;
                context.TextMatrix = PdfMatrix.Multiply(new PdfMatrix(1, 0, 0, 1, advance, 0), context.TextMatrix);
            }

            // A non-clip mode with an empty path has nothing to paint. Clip modes go on, so
            // TextClip is created even when no outline was added.
            if (glyphs.IsEmpty && mode < 4)
                return;

            // Modes 0-2 and 4-6 fill, stroke or both; modes 3 and 7 paint nothing.
            bool fill = mode == 0 || mode == 2 || mode == 4 || mode == 6;
            bool stroke = mode == 1 || mode == 2 || mode == 5 || mode == 6;
            if (!glyphs.IsEmpty && (fill || stroke))
                PaintPath(document, resources, glyphs, fill, stroke, false, output, context);

            if (mode >= 4)
            {
                if (context.TextClip == null)
                    context.TextClip = new PagePath();

                // The render matrix already placed the outlines through the text matrix, so they
                // join the clip with the identity matrix. Clips from several strings accumulate
                // until ET.
                context.TextClip.Append(glyphs, PdfMatrix.Identity);
            }
        }

        private static void addGlyphOutline(FT_Face face, ExtendedGlyph glyph, PdfMatrix renderMatrix,
            PagePath target, PageOperationContext context)
        {
            int index = -1;
            Glyph g = glyph.Glyph;
            if (g != null)
            {
                // A named glyph with index 0 is looked up by name in the face. A result of 0 or
                // less, from .notdef or a failed lookup, draws nothing.
                if (g.Named && g.Index == 0)
                    index = FT_Face.FT_Get_Name_Index(face, g.Name);
                else
                    index = g.Index;
            }

            if (index <= 0)
                return;

            // Outlines are cached in the dictionary the context keeps for this face. Null results
            // from failed loads are cached too, so each index is loaded at most once.
            Dictionary<int, PagePath> outlines = context.GetGlyphOutlines(face);
            PagePath outline;
            if (!outlines.TryGetValue(index, out outline))
            {
                outline = loadOutline(face, index);
                outlines.Add(index, outline);
            }

            if (outline == null || outline.IsEmpty)
                return;

            // Outline coordinates are in font units, and dividing by units per em (1000 when the
            // face reports none) brings them to one em. With 2048 units per em, a point at 1024
            // becomes 0.5, which the render matrix then scales by the font size.
            double unitsPerEm = face.Units_per_EM > 0 ? face.Units_per_EM : 1000;
            PdfMatrix toUser = PdfMatrix.Multiply(new PdfMatrix(1 / unitsPerEm, 0, 0, 1 / unitsPerEm, 0, 0), renderMatrix);
            target.Append(outline, toUser);
        }

        /// <summary>
        /// The outline of a glyph in font units; null when the glyph cannot be loaded.
        /// </summary>
        private static PagePath loadOutline(FT_Face face, int index)
        {
            // FT_LOAD_NO_SCALE keeps coordinates in unscaled font units, which addGlyphOutline
            // scales. A nonzero error code yields null.
            if (FT_Face.FT_Load_Glyph(face, index, (int)FT_LOAD.FT_LOAD_NO_SCALE) != 0)
                return null;

            PagePath path = new PagePath();
            FT_Outline_Funcs funcs = new FT_Outline_Funcs(
                delegate(FT_Vector to, object user)
                {
                    // Each move starts a new contour, so the one before it is closed first.
                    path.Close();
                    path.MoveTo(to.X, to.Y);
                    return 0;
                },
                delegate(FT_Vector to, object user)
                {
                    path.LineTo(to.X, to.Y);
                    return 0;
                },
                delegate(FT_Vector control, FT_Vector to, object user)
                {
                    // A quadratic segment as the cubic of the same shape.
                    PdfPoint from = path.CurrentPoint;
                    // The control points sit two thirds of the way from each end toward the
                    // quadratic control. From (0,0) with control (30,60) to (90,0), this gives
                    // (20,40) and (50,40).
                    double c1x = from.X + 2.0 / 3 * (control.X - from.X);
                    double c1y = from.Y + 2.0 / 3 * (control.Y - from.Y);
                    double c2x = to.X + 2.0 / 3 * (control.X - to.X);
                    double c2y = to.Y + 2.0 / 3 * (control.Y - to.Y);
                    path.CurveTo(c1x, c1y, c2x, c2y, to.X, to.Y);
                    return 0;
                },
                delegate(FT_Vector control1, FT_Vector control2, FT_Vector to, object user)
                {
                    path.CurveTo(control1.X, control1.Y, control2.X, control2.Y, to.X, to.Y);
                    return 0;
                },
                0, 0);

            face.Glyph.Outline.FT_Outline_Decompose(funcs, null);
            // No move callback follows the last contour, so it is closed here.
            path.Close();
            return path;
        }

        private static void paintType3Glyph(IDocument document, ResourceDictionary resources, Type3FontDictionary font,
            ExtendedGlyph glyph, PdfMatrix renderMatrix, IDrawOutput output, PageOperationContext context)
        {
            PdfStreamImpl proc = font.GetCharProc(glyph.Glyph != null ? glyph.Glyph.Name : null);
            // The procedure is looked up by glyph name. If none is found or BeginForm returns
            // false, the glyph is skipped; otherwise EndForm in the finally block always pairs
            // with it.
            if (proc == null || !context.BeginForm(proc))
                return;

            try
            {
                double[] fm = font.FontMatrix;
                PdfMatrix fontMatrix = new PdfMatrix(fm[0], fm[1], fm[2], fm[3], fm[4], fm[5]);
                XObjectImpl procedure = context.GetForm(document, proc);
                PdfDictionaryImpl fontResources = font.Resources;
                ResourceDictionary glyphResources = fontResources != null
                    ? new ResourceDictionary(font.Dictionary, font.Dictionary, fontResources) : resources;

                context.SaveState();
                output.SaveGraphicsState();
                // Glyph space maps through FontMatrix, then the render matrix, then the current
                // CTM. A FontMatrix of 0.001 with size 12 makes 1000 glyph units span 12 text
                // units.
                context.State.Ctm = PdfMatrix.Multiply(fontMatrix, PdfMatrix.Multiply(renderMatrix, context.State.Ctm));
                // The procedure may run text operators that move the text matrices. Restoring them
                // afterwards keeps the outer string's position, which showString advances itself
                // after this call.
                PdfMatrix textMatrix = context.TextMatrix;
                PdfMatrix lineMatrix = context.TextLineMatrix;
                Draw(document, glyphResources, procedure.GetOperations(), output, context);
                context.TextMatrix = textMatrix;
                context.TextLineMatrix = lineMatrix;
                context.RestoreState();
                output.RestoreGraphicsState();
            }
            finally
            {
                context.EndForm(proc);
            }
        }
    }
}
