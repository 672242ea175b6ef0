/*
 * Handles the operators that put marks on the page: marked-content nesting, building a path on the
 * context and painting or clipping it, shadings, and fills with shading or tiling patterns.
 * runMarks routes each operator: marked-content operators first, then path operators through
 * runPath, then anything else to runText. The path being built and the clip rule waiting for the
 * next painting operator live on the context between operators, and endPath clears both. Pattern
 * painting saves and restores the context state and the output together, and tiling re-enters Draw
 * once per cell with the cell form's resources.
 */
using System;
using System.Collections.Generic;

using BitMiracle.Quaralix.Pdf.Internal.Colors;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Pdf.Internal.Operators;

namespace BitMiracle.Quaralix.Pdf.Internal.PageOperations
{
    /// <summary>
    /// The operators that paint marks: path construction and painting, clipping, shadings and
    /// pattern fills, text, and marked content with optional content.
    /// </summary>
    internal static partial class CanvasPainter
    {
        /// <summary>
        /// Limits the number of tiles one tiling-pattern fill may draw, which bounds the work when
        /// the clip area is large compared with the step.
        /// </summary>
        private const int MaxPatternCells = 20000;

        private static void runMarks(IDocument document, ResourceDictionary resources,
            PageOperation operation, IDrawOutput output, PageOperationContext context)
        {
            string op = operation.Operator;
            switch (op)
            {
                // Marked-content operators are handled before the PaintsMarks check, so the
                // nesting of hidden sections stays balanced for every output.
                case "BMC":
                    context.BeginMarkedContent(false);
                    return;

                case "BDC":
                    context.BeginMarkedContent(isHiddenSection(document, resources, operation, context));
                    return;

                case "EMC":
                    context.EndMarkedContent();
                    return;
            }

            // Outputs that do not paint marks ignore every other operator here.
            if (!output.PaintsMarks)
                return;

            // runPath returns true when it consumed the operator; anything it does not know goes
            // on to runText.
            if (runPath(document, resources, operation, output, context))
                return;

            runText(document, resources, operation, output, context);
        }

        /// <summary>
        /// True for an operator that paints nothing inside a section optional content hides;
        /// paths still end there.
        /// </summary>
        private static bool skipHidden(PageOperation operation, PageOperationContext context)
        {
            // Only XObjects, inline images and shadings are skipped; path operators go through,
            // because endPath itself skips painting when hidden but still applies a pending clip.
            if (!context.IsHidden)
                return false;

            switch (operation.Operator)
            {
                case OperatorNames.PaintXObject:
                case OperatorNames.BeginInlineImage:
                case "sh":
                    return true;
            }

            return false;
        }

        private static bool runPath(IDocument document, ResourceDictionary resources,
            PageOperation operation, IDrawOutput output, PageOperationContext context)
        {
            // Read once for "h", which never creates a path; the building operators create one
            // lazily through ensurePath.
            PagePath path = context.Path;
            double[] n;
            switch (operation.Operator)
            {
                case "m":
                    // When the operands cannot be read as numbers, the operator is still consumed
                    // and simply has no effect.
                    if ((n = operation.GetNumbers(0, 2)) != null)
                        ensurePath(context).MoveTo(n[0], n[1]);
                    return true;

                case "l":
                    if ((n = operation.GetNumbers(0, 2)) != null)
                        ensurePath(context).LineTo(n[0], n[1]);
                    return true;

                case "c":
                    if ((n = operation.GetNumbers(0, 6)) != null)
                        ensurePath(context).CurveTo(n[0], n[1], n[2], n[3], n[4], n[5]);
                    return true;

                // In "v" the first control point is the current point, so two operands are used as
                // the second control point and the end point.
                case "v":
                    if ((n = operation.GetNumbers(0, 4)) != null)
                    {
                        PagePath p = ensurePath(context);
                        PdfPoint current = p.CurrentPoint;
                        p.CurveTo(current.X, current.Y, n[0], n[1], n[2], n[3]);
                    }

                    return true;

                // In "y" the second control point equals the end point, so n[2], n[3] appear
                // twice.
                case "y":
                    if ((n = operation.GetNumbers(0, 4)) != null)
                        ensurePath(context).CurveTo(n[0], n[1], n[2], n[3], n[2], n[3]);
                    return true;

                case "h":
                    if (path != null)
                        path.Close();
                    return true;

                case "re":
                    if ((n = operation.GetNumbers(0, 4)) != null)
                        ensurePath(context).Rectangle(n[0], n[1], n[2], n[3]);
                    return true;

                // PendingClip records the clip rule until the next painting operator: false for
                // nonzero winding, true for even-odd, null for no clip.
                case "W":
                    context.PendingClip = false;
                    return true;

                case "W*":
                    context.PendingClip = true;
                    return true;

                // endPath arguments are close, fill, stroke, evenOdd; for example "b*" passes true
                // for all four.
                case "S":
                    endPath(document, resources, output, context, false, false, true, false);
                    return true;

                case "s":
                    endPath(document, resources, output, context, true, false, true, false);
                    return true;

                case "f":
                case "F":
                    endPath(document, resources, output, context, false, true, false, false);
                    return true;

                case "f*":
                    endPath(document, resources, output, context, false, true, false, true);
                    return true;

                case "B":
                    endPath(document, resources, output, context, false, true, true, false);
                    return true;

                case "B*":
                    endPath(document, resources, output, context, false, true, true, true);
                    return true;

                case "b":
                    endPath(document, resources, output, context, true, true, true, false);
                    return true;

                case "b*":
                    endPath(document, resources, output, context, true, true, true, true);
                    return true;

                // "n" paints nothing, but a pending clip still takes effect in endPath.
                case "n":
                    endPath(document, resources, output, context, false, false, false, false);
                    return true;

                // A shading is painted over the current clip with no path, looked up by name in
                // the resources; without resources or a match nothing happens.
                case "sh":
                    PdfNameImpl name = operation.GetName(0);
                    if (name != null && resources != null)
                    {
                        PdfDictionaryImpl shading = resources.GetShading(document, name.Value);
                        if (shading != null)
                            output.PaintShading(new ShadingImpl(document, resources, shading), context);
                    }

                    return true;
            }

            return false;
        }

        private static PagePath ensurePath(PageOperationContext context)
        {
            if (context.Path == null)
                context.Path = new PagePath();

            return context.Path;
        }

        private static void endPath(IDocument document, ResourceDictionary resources, IDrawOutput output,
            PageOperationContext context, bool close, bool fill, bool stroke, bool evenOdd)
        {
            // The path and the pending clip are taken and cleared before the null check, so a
            // painting operator with no path still drops a pending W.
            PagePath path = context.Path;
            bool? clip = context.PendingClip;
            context.Path = null;
            context.PendingClip = null;
            if (path == null)
                return;

            if (close)
                path.Close();

            // Inside a hidden optional-content section the paint is skipped, but the clip is still
            // applied, so the clipping state matches what it would be if the section were shown.
            if (!context.IsHidden)
                PaintPath(document, resources, path, fill, stroke, evenOdd, output, context);

            // The clip is set after painting, so the path's own paint is not cut by the clip it
            // creates.
            if (clip.HasValue)
                output.ClipPath(path, clip.Value, false, context);
        }

        /// <summary>
        /// Fills and strokes the path with the colours of the state, patterns included.
        /// </summary>
        public static void PaintPath(IDocument document, ResourceDictionary resources, PagePath path,
            bool fill, bool stroke, bool evenOdd, IDrawOutput output, PageOperationContext context)
        {
            GraphicsState state = context.State;
            // Fill comes before stroke, so the stroke lies on top of the fill.
            if (fill)
            {
                if (state.FillPattern != null)
                    paintPattern(document, resources, path, evenOdd, false, output, context);
                else
                    output.FillPath(path, evenOdd, context);
            }

            if (stroke)
            {
                if (state.StrokePattern != null)
                    paintPattern(document, resources, path, false, true, output, context);
                else
                    output.StrokePath(path, context);
            }
        }

        /// <summary>
        /// Paints the pattern of the fill (or stroke) colour inside the path (or its stroke).
        /// </summary>
        private static void paintPattern(IDocument document, ResourceDictionary resources, PagePath path,
            bool evenOdd, bool stroke, IDrawOutput output, PageOperationContext context)
        {
            GraphicsState state = context.State;
            string name = stroke ? state.StrokePattern : state.FillPattern;
            // The pattern name from the colour state is resolved through the page resources; a
            // missing pattern is logged and paints nothing.
            PdfDictionaryImpl pattern = resources != null ? document.GetDictionary(resources.GetPattern(document, name)) : null;
            if (pattern == null)
            {
                Log.Warn(string.Format("Pattern {0} not found in resources", name));
                return;
            }

            // Without a six-number /Matrix the pattern space is the context's PatternMatrix
            // unchanged.
            PdfMatrix matrix = PdfMatrix.Identity;
            PdfArrayImpl matrixArray = document.GetArray(pattern["Matrix"]);
            if (matrixArray != null && matrixArray.Count == 6)
                matrix = matrixArray.ToMatrix(document);

            PdfNumberImpl type = document.GetNumber(pattern["PatternType"]);
            // The try/finally restores both the context and the output even when painting throws,
            // so the changes below do not outlast this fill.
            context.SaveState();
            output.SaveGraphicsState();
            try
            {
                // The pattern shows only inside the path, or inside its stroke outline when stroke
                // is true.
                output.ClipPath(path, evenOdd, stroke, context);
                if (stroke)
                {
                    // Inside the pattern the stroke paints as a fill.
                    context.State.FillAlpha = context.State.StrokeAlpha;
                }

                // Pattern space is placed relative to the context's PatternMatrix rather than the
                // current CTM, so transforms applied after the pattern space was set do not move
                // the pattern.
                PdfMatrix patternCtm = PdfMatrix.Multiply(matrix, context.PatternMatrix);
                // PatternType 2 is a shading pattern: its optional ExtGState is applied, and the
                // shading paints in pattern space.
                if (type != null && type.IntValue == 2)
                {
                    PdfDictionaryImpl extGState = document.GetDictionary(pattern["ExtGState"]);
                    if (extGState != null)
                        applyExtGState(document, context.State, extGState);

                    context.State.Ctm = patternCtm;
                    PdfObjectImpl shading = pattern["Shading"];
                    if (shading != null)
                        output.PaintShading(new ShadingImpl(document, resources, shading), context);
                }
                else if (pattern is PdfStreamImpl)
                {
                    paintTiles(document, (PdfStreamImpl)pattern, patternCtm, stroke, output, context);
                }
            }
            finally
            {
                context.RestoreState();
                output.RestoreGraphicsState();
            }
        }

        /// <summary>
        /// Draws every tile whose BBox may meet the clip bounds in pattern space, each tile clipped
        /// to the BBox and offset by whole steps.
        /// </summary>
        private static void paintTiles(IDocument document, PdfStreamImpl pattern, PdfMatrix patternCtm,
            bool stroke, IDrawOutput output, PageOperationContext context)
        {
            PdfArrayImpl bboxArray = document.GetArray(pattern["BBox"]);
            PdfNumberImpl xStepNumber = document.GetNumber(pattern["XStep"]);
            PdfNumberImpl yStepNumber = document.GetNumber(pattern["YStep"]);
            if (bboxArray == null || bboxArray.Count != 4 || xStepNumber == null || yStepNumber == null)
                return;

            double[] b = bboxArray.ToDoubles(document);
            // The BBox corners are put in order so the cell range below uses the true left and
            // right edges.
            double bx0 = Math.Min(b[0], b[2]), bx1 = Math.Max(b[0], b[2]);
            double by0 = Math.Min(b[1], b[3]), by1 = Math.Max(b[1], b[3]);
            // A zero step would need an unbounded number of cells, so such a pattern is skipped.
            double xStep = Math.Abs(xStepNumber.RealValue);
            double yStep = Math.Abs(yStepNumber.RealValue);
            if (xStep == 0 || yStep == 0)
                return;

            PdfRectangle bounds;
            // GetClipBounds gives the current clip area in pattern space; when it gives none,
            // nothing is drawn.
            if (!output.GetClipBounds(patternCtm, out bounds))
                return;

            // The range covers every cell whose BBox can reach the bounds. Example: bounds from x
            // = 0 to 100, BBox x 0..10, step 10 gives i0 = floor(-10 / 10) = -1 and i1 = ceil(100
            // / 10) = 10, so 12 columns.
            int i0 = (int)Math.Floor((bounds.Left - bx1) / xStep);
            int i1 = (int)Math.Ceiling((bounds.Right - bx0) / xStep);
            int j0 = (int)Math.Floor((Math.Min(bounds.Top, bounds.Bottom) - by1) / yStep);
            int j1 = (int)Math.Ceiling((Math.Max(bounds.Top, bounds.Bottom) - by0) / yStep);
            // The product is taken in long so a huge range cannot overflow int before it is
            // compared with the limit.
            if ((long)(i1 - i0 + 1) * (j1 - j0 + 1) > MaxPatternCells)
            {
                Log.Warn("Tiling pattern has too many cells to paint");
                return;
            }

            // An uncoloured pattern paints its cells in the colour given with the pattern name.
            GraphicsState state = context.State;
            // PaintType 2 is uncoloured and uses the RGB colour of the current fill (or stroke)
            // state; coloured patterns start with black and set their own colours. The state was
            // saved in paintPattern, so these changes are undone afterwards.
            PdfNumberImpl paintType = document.GetNumber(pattern["PaintType"]);
            bool uncoloured = paintType != null && paintType.IntValue == 2;
            double[] rgb = uncoloured ? state.GetRgb(stroke) : new double[] { 0, 0, 0 };
            // Clearing the pattern names means that path painting inside the cells uses the plain
            // colour set here instead of this pattern.
            state.FillPattern = null;
            state.StrokePattern = null;
            state.FillColorSpace = new RgbColorSpaceImpl();
            state.StrokeColorSpace = state.FillColorSpace;
            state.FillColor = rgb;
            state.StrokeColor = rgb;

            XObjectImpl cell = context.GetForm(document, pattern);
            // When BeginForm refuses the pattern nothing is drawn; EndForm in the finally block
            // therefore runs only after a successful BeginForm.
            if (!context.BeginForm(pattern))
                return;

            // Each cell sets PatternMatrix to its own CTM, so patterns used inside a cell are
            // placed relative to that cell; the saved value is restored at the end.
            PdfMatrix savedPatternMatrix = context.PatternMatrix;
            try
            {
                for (int j = j0; j <= j1; j++)
                {
                    for (int i = i0; i <= i1; i++)
                    {
                        context.SaveState();
                        output.SaveGraphicsState();
                        // The cell is shifted by whole steps in pattern space; for example, i = 2
                        // and j = -1 with steps of 10 give a translation of (20, -10) before
                        // patternCtm.
                        PdfMatrix cellCtm = PdfMatrix.Multiply(new PdfMatrix(1, 0, 0, 1, i * xStep, j * yStep), patternCtm);
                        context.State.Ctm = cellCtm;
                        context.PatternMatrix = cellCtm;

                        // Each tile is clipped to the pattern BBox, so content outside the cell
                        // box does not show.
                        PagePath box = new PagePath();
                        box.Rectangle(bx0, by0, bx1 - bx0, by1 - by0);
                        output.ClipPath(box, false, false, context);
                        // The cell's content runs through Draw with the pattern's own resources,
                        // not the page's.
                        Draw(document, cell.Resources, cell.GetOperations(), output, context);

                        context.RestoreState();
                        output.RestoreGraphicsState();
                    }
                }
            }
            finally
            {
                context.PatternMatrix = savedPatternMatrix;
                context.EndForm(pattern);
            }
        }

        /// <summary>
        /// A form with a transparency /Group is composited as one object.
        /// </summary>
        private static bool beginFormGroup(IDocument document, PdfStreamImpl stream, IDrawOutput output,
            PageOperationContext context)
        {
            // Returns true only when a group was begun, so the caller knows a matching group end
            // is needed.
            if (!output.PaintsMarks)
                return false;

            PdfDictionaryImpl group = document.GetDictionary(stream["Group"]);
            PdfNameImpl subtype = group != null ? document.GetName(group["S"]) : null;
            if (subtype == null || subtype.Value != "Transparency")
                return false;

            // A missing /I or /K counts as false.
            PdfBooleanImpl isolated = document.GetBool(group["I"]);
            PdfBooleanImpl knockout = document.GetBool(group["K"]);
            output.BeginGroup(isolated != null && isolated.Value, knockout != null && knockout.Value, context);
            return true;
        }

        /// <summary>
        /// Clips to the form's BBox, with the corners put in order; outputs that do not paint marks
        /// skip this.
        /// </summary>
        private static void clipToFormBox(IDocument document, PdfStreamImpl stream, IDrawOutput output,
            PageOperationContext context)
        {
            if (!output.PaintsMarks)
                return;

            PdfArrayImpl bbox = document.GetArray(stream["BBox"]);
            if (bbox == null || bbox.Count != 4)
                return;

            double[] b = bbox.ToDoubles(document);
            PagePath box = new PagePath();
            box.Rectangle(Math.Min(b[0], b[2]), Math.Min(b[1], b[3]), Math.Abs(b[2] - b[0]), Math.Abs(b[3] - b[1]));
            output.ClipPath(box, false, false, context);
        }

        /// <summary>
        /// Draws a form (a soft mask's group) with a fresh graphics state under the given CTM.
        /// </summary>
        public static void DrawForm(IDocument document, PdfStreamImpl stream, PdfMatrix ctm,
            IDrawOutput output, PageOperationContext parent)
        {
            // A fresh context starts from a new graphics state, so nothing from the parent's state
            // except the CTM applies; the hidden optional-content groups are shared so visibility
            // stays the same as on the page.
            PageOperationContext context = new PageOperationContext();
            context.State.Ctm = ctm;
            // Patterns used inside the form are placed relative to the given CTM.
            context.PatternMatrix = ctm;
            context.HiddenGroups = parent.HiddenGroups;
            context.HiddenGroupNames = parent.HiddenGroupNames;
            paintForm(document, null, stream, output, context);
        }

        private static bool isHiddenSection(IDocument document, ResourceDictionary resources,
            PageOperation operation, PageOperationContext context)
        {
            PdfNameImpl tag = operation.GetName(0);
            // Only a BDC tagged /OC that has a properties operand can hide a section.
            if (tag == null || tag.Value != "OC" || operation.OperandCount < 2)
                return false;

            PdfObjectImpl properties = operation.GetOperand(1);
            PdfNameImpl name = properties as PdfNameImpl;
            // A name operand is resolved through the resources to the group's /Name and matched
            // against HiddenGroupNames; an inline dictionary is checked as a group or membership
            // dictionary.
            if (name != null)
            {
                // Named properties are matched by the /Name of the group they refer to.
                string groupName = resources != null ? resources.GetOptionalContentName(document, name.Value) : null;
                return groupName != null && context.HiddenGroupNames != null && context.HiddenGroupNames.Contains(groupName);
            }

            return IsHiddenByOptionalContent(document, properties, context.HiddenGroups);
        }

        /// <summary>
        /// True when an optional content group (or membership dictionary) is off in the default
        /// configuration.
        /// </summary>
        public static bool IsHiddenByOptionalContent(IDocument document, PdfObjectImpl oc, HashSet<PdfObjectImpl> hiddenGroups)
        {
            // With no hidden groups, nothing is hidden.
            if (oc == null || hiddenGroups == null || hiddenGroups.Count == 0)
                return false;

            PdfDictionaryImpl dict = document.GetDictionary(oc);
            if (dict == null)
                return false;

            PdfNameImpl type = document.GetName(dict["Type"]);
            // A membership dictionary lists its groups in /OCGs as an array or as a single
            // dictionary; entries that are not dictionaries are dropped, and an empty list hides
            // nothing.
            if (type != null && type.Value == "OCMD")
            {
                List<PdfDictionaryImpl> groups = new List<PdfDictionaryImpl>();
                PdfObjectImpl ocgs = document.GetDirectObject(dict["OCGs"]);
                PdfArrayImpl array = ocgs as PdfArrayImpl;
                if (array != null)
                {
                    for (int i = 0; i < array.Count; i++)
                    {
                        PdfDictionaryImpl g = document.GetDictionary(array[i]);
                        if (g != null)
                            groups.Add(g);
                    }
                }
                else if (ocgs is PdfDictionaryImpl)
                {
                    groups.Add((PdfDictionaryImpl)ocgs);
                }

                if (groups.Count == 0)
                    return false;

                PdfNameImpl policy = document.GetName(dict["P"]);
                // Without /P the policy is AnyOn; an unknown value also falls back to AnyOn in the
                // switch below.
                string p = policy != null ? policy.Value : "AnyOn";
                // Counts the listed groups that are on, that is, not in the hidden set.
                int on = 0;
                foreach (PdfDictionaryImpl g in groups)
                {
                    if (!hiddenGroups.Contains(g))
                        on++;
                }

                // Example with groups A and B where only A is hidden, so on = 1: AllOn hides (1 ≠
                // 2), AnyOff shows, AllOff hides (1 ≠ 0), AnyOn shows.
                switch (p)
                {
                    case "AllOn": return on != groups.Count;
                    case "AnyOff": return on == groups.Count;
                    case "AllOff": return on != 0;
                    default: return on == 0;
                }
            }

            // A plain group is hidden exactly when the hidden set contains it.
            return hiddenGroups.Contains(dict);
        }
    }
}
