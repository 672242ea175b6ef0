/*
 * Interprets parsed content streams. DrawContents resolves the page's resources and passes its
 * parsed operations to Draw, which runs each one through run; a PdfException is logged and
 * reported, and drawing goes on. run handles the graphics-state, colour, XObject and inline image
 * operators and hands every other operator to runMarks. Draw records the state depth on entry and
 * afterwards restores any states left open by unmatched q, so each stream, including every form
 * drawn through it, ends at the depth it started. In the shown code, context saves and restores
 * are paired with the output's SaveGraphicsState and RestoreGraphicsState.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using BitMiracle.Quaralix.Pdf.Internal.Colors;
using BitMiracle.Quaralix.Pdf.Internal.Images;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Pdf.Internal.Operators;
using BitMiracle.Quaralix.Pdf.Internal.Parsing;

namespace BitMiracle.Quaralix.Pdf.Internal.PageOperations
{
    /// <summary>
    /// Runs page operations against a graphics state and a device: q/Q, cm, the line and colour
    /// operators, gs, and Do and inline images. Form XObjects are run in place with their
    /// /Matrix and their /Resources (or the caller's, when they have none). Operators it does not
    /// know change nothing.
    /// </summary>
    internal static partial class CanvasPainter
    {
        private static readonly LogWrapper Log = new LogWrapper("CanvasPainter");

        /// <summary>
        /// Runs the page's contents with its own or inherited resources.
        /// </summary>
        public static void DrawContents(PageImpl page, IDrawOutput output, PageOperationContext context)
        {
            IDocument document = page.Document;
            ResourceDictionary resources = null;
            // Resources may come from the page or an ancestor through GetInheritable. When there
            // are none, resources stays null, and operators that look up names, such as gs and Do,
            // do nothing.
            PdfDictionaryImpl resourcesDictionary = document.GetDictionary(page.GetInheritable("Resources"));
            if (resourcesDictionary != null)
            {
                // The container is the page only when the page holds the entry itself; an
                // inherited dictionary would be copied before any change.
                PdfDictionaryImpl container = page.Dictionary["Resources"] != null ? page.Dictionary : null;
                resources = new ResourceDictionary(page.Dictionary, container, resourcesDictionary);
            }

            Draw(document, resources, ContentStreamParser.ReadContents(document, page.Contents), output, context);
        }

        public static void Draw(IDocument document, ResourceDictionary resources,
            IList<PageOperation> operations, IDrawOutput output, PageOperationContext context)
        {
            // The entry depth is the floor for this stream: Q cannot pop below it, and the loop at
            // the end restores down to it.
            int depth = context.StateDepth;
            foreach (PageOperation operation in operations)
            {
                try
                {
                    run(document, resources, operation, output, context, depth);
                }
                catch (PdfException e)
                {
                    string message = "Failed to run operation " + operation.Operator;
                    Log.Error(message, e);
                    document.OnError(message);
                }
            }

            // Closes states left open by q without a matching Q. Entering at depth 2 and ending at
            // 4 restores twice, in both the context and the output.
            while (context.StateDepth > depth)
            {
                context.RestoreState();
                output.RestoreGraphicsState();
            }
        }

        private static void run(IDocument document, ResourceDictionary resources,
            PageOperation operation, IDrawOutput output, PageOperationContext context, int baseDepth)
        {
            GraphicsState state = context.State;
            if (skipHidden(operation, context))
                return;

            switch (operation.Operator)
            {
                case OperatorNames.SaveState:
                    context.SaveState();
                    output.SaveGraphicsState();
                    break;

                // The output is restored only when the context's RestoreState returns true, which
                // keeps the two stacks aligned.
                case OperatorNames.RestoreState:
                    // A Q without its q in this stream does not reach the caller's states.
                    if (context.StateDepth > baseDepth && context.RestoreState())
                        output.RestoreGraphicsState();
                    break;

                case OperatorNames.ConcatMatrix:
                    double[] m = operation.GetNumbers(0, 6);
                    if (m != null)
                        state.Ctm = PdfMatrix.Multiply(new PdfMatrix(m[0], m[1], m[2], m[3], m[4], m[5]), state.Ctm);
                    break;

                case OperatorNames.LineWidth:
                    setNumber(operation, v => state.LineWidth = v);
                    break;

                case OperatorNames.LineCap:
                    setNumber(operation, v => state.LineCap = (int)v);
                    break;

                case OperatorNames.LineJoin:
                    setNumber(operation, v => state.LineJoin = (int)v);
                    break;

                case OperatorNames.MiterLimit:
                    setNumber(operation, v => state.MiterLimit = v);
                    break;

                case OperatorNames.Dash:
                    // The first operand must be an array or the dash stays unchanged; a missing
                    // phase becomes 0.
                    setDash(state, operation.OperandCount > 0 ? operation.GetOperand(0) : null,
                        operation.GetNumber(1));
                    break;

                case OperatorNames.ExtGState:
                    PdfNameImpl gsName = operation.GetName(0);
                    if (gsName != null && resources != null)
                        applyExtGState(document, state, resources.GetExtGState(document, gsName.Value));
                    break;

                case OperatorNames.StrokeColorSpace:
                case OperatorNames.FillColorSpace:
                    setColorSpace(document, resources, state, operation);
                    break;

                case OperatorNames.StrokeColor:
                case OperatorNames.StrokeColorN:
                case OperatorNames.FillColor:
                case OperatorNames.FillColorN:
                    setColor(state, operation);
                    break;

                case OperatorNames.StrokeGray:
                case OperatorNames.FillGray:
                    setDeviceColor(state, operation, new GrayColorSpaceImpl(), 1);
                    break;

                case OperatorNames.StrokeRgb:
                case OperatorNames.FillRgb:
                    setDeviceColor(state, operation, new RgbColorSpaceImpl(), 3);
                    break;

                case OperatorNames.StrokeCmyk:
                case OperatorNames.FillCmyk:
                    setDeviceColor(state, operation, new CmykColorSpaceImpl(), 4);
                    break;

                case OperatorNames.PaintXObject:
                    PdfNameImpl xobjectName = operation.GetName(0);
                    if (xobjectName != null && resources != null)
                        paintXObject(document, resources, xobjectName.Value, output, context);
                    break;

                case OperatorNames.BeginInlineImage:
                    InlineImageOperation inline = operation as InlineImageOperation;
                    if (inline != null)
                        paintInlineImage(document, resources, inline, output, context);
                    break;

                default:
                    runMarks(document, resources, operation, output, context);
                    break;
            }
        }

        private static void setNumber(PageOperation operation, Action<double> setter)
        {
            PdfNumberImpl number = operation.GetNumber(0);
            if (number != null)
                setter(number.RealValue);
        }

        private static void setDash(GraphicsState state, PdfObjectImpl array, PdfNumberImpl phase)
        {
            PdfArrayImpl dashArray = array as PdfArrayImpl;
            if (dashArray == null)
                return;

            double[] values = new double[dashArray.Count];
            for (int i = 0; i < values.Length; i++)
            {
                PdfNumberImpl number = dashArray[i] as PdfNumberImpl;
                // Non-numeric entries become 0 rather than being dropped, so the array keeps its
                // length.
                values[i] = number != null ? number.RealValue : 0;
            }

            state.DashArray = values;
            state.DashPhase = phase != null ? phase.RealValue : 0;
        }

        private static void applyExtGState(IDocument document, GraphicsState state, PdfDictionaryImpl gs)
        {
            if (gs == null)
                return;

            PdfNumberImpl number;
            // Only entries present as numbers change the state; every other value keeps its
            // current setting.
            if ((number = document.GetNumber(gs["LW"])) != null)
                state.LineWidth = number.RealValue;

            if ((number = document.GetNumber(gs["LC"])) != null)
                state.LineCap = (int)number.IntValue;

            if ((number = document.GetNumber(gs["LJ"])) != null)
                state.LineJoin = (int)number.IntValue;

            if ((number = document.GetNumber(gs["ML"])) != null)
                state.MiterLimit = number.RealValue;

            if ((number = document.GetNumber(gs["CA"])) != null)
                state.StrokeAlpha = number.RealValue;

            if ((number = document.GetNumber(gs["ca"])) != null)
                state.FillAlpha = number.RealValue;

            PdfArrayImpl dash = document.GetArray(gs["D"]);
            // /D is used only in the two-element form of array and phase.
            if (dash != null && dash.Count == 2)
                setDash(state, document.GetArray(dash[0]), document.GetNumber(dash[1]));

            PdfObjectImpl blend = document.GetDirectObject(gs["BM"]);
            PdfArrayImpl blendArray = blend as PdfArrayImpl;
            // When the blend mode is an array, its first entry is used.
            if (blendArray != null && blendArray.Count > 0)
                blend = document.GetDirectObject(blendArray[0]);

            PdfNameImpl blendName = blend as PdfNameImpl;
            if (blendName != null)
                state.BlendMode = blendName.Value;

            PdfObjectImpl softMask = gs["SMask"];
            if (softMask != null)
            {
                state.SoftMask = document.GetDirectObject(softMask);
                // The soft mask is stored with the CTM in force when gs runs, so later cm
                // operators do not change that recorded matrix.
                state.SoftMaskMatrix = state.Ctm;
            }
        }

        private static void setColorSpace(IDocument document, ResourceDictionary resources,
            GraphicsState state, PageOperation operation)
        {
            PdfNameImpl name = operation.GetName(0);
            if (name == null)
                return;

            ColorSpaceImpl colorSpace = ResolveColorSpace(document, resources, name);
            if (colorSpace == null)
            {
                Log.Warn(name, "Unknown colour space {0}", name.Value);
                return;
            }

            // Selecting a colour space also sets its initial colour and clears any pattern,
            // through setPaint.
            setPaint(state, operation.Operator == OperatorNames.StrokeColorSpace, colorSpace, colorSpace.GetInitialColor());
        }

        /// <summary>
        /// A colour space operand or image entry: a device or Pattern name, a name in the
        /// resources' /ColorSpace, or an array.
        /// </summary>
        public static ColorSpaceImpl ResolveColorSpace(IDocument document, ResourceDictionary resources, PdfObjectImpl colorSpaceObject)
        {
            PdfNameImpl name = document.GetName(colorSpaceObject);
            // A name defined in the resources' colour spaces is replaced by its definition. Any
            // other name, such as a device name, goes to the factory unchanged.
            if (name != null && resources != null)
            {
                PdfObjectImpl named = resources.GetColorspace(document, name.Value);
                if (named != null)
                    colorSpaceObject = named;
            }

            return getColorSpaceFactory(document).CreateColorSpace(colorSpaceObject);
        }

        private static ColorSpaceFactory getColorSpaceFactory(IDocument document)
        {
            // A document without a factory gets a new one on each call.
            return document.ColorSpaceFactory ?? new ColorSpaceFactory(document);
        }

        private static void setColor(GraphicsState state, PageOperation operation)
        {
            bool stroke = operation.Operator == OperatorNames.StrokeColor || operation.Operator == OperatorNames.StrokeColorN;
            int count = operation.OperandCount;
            string pattern = null;
            // For SCN and scn, a trailing name is taken as the pattern and left out of the
            // numbers. For example, 0.5 /P1 scn gives colour [0.5] and pattern P1.
            PdfNameImpl last = operation.GetName(count - 1);
            if (last != null)
            {
                pattern = last.Value;
                count--;
            }

            double[] values = operation.GetNumbers(0, count);
            // If the numbers cannot be read, both colour and pattern stay as they were.
            if (values == null)
                return;

            if (stroke)
            {
                state.StrokeColor = values;
                state.StrokePattern = pattern;
            }
            else
            {
                state.FillColor = values;
                state.FillPattern = pattern;
            }
        }

        private static void setDeviceColor(GraphicsState state, PageOperation operation,
            ColorSpaceImpl colorSpace, int count)
        {
            double[] values = operation.GetNumbers(0, count);
            if (values != null)
                setPaint(state, char.IsUpper(operation.Operator[0]), colorSpace, values);
        }

        /// <summary>
        /// Sets the stroke (or fill) colour space and colour, which ends any pattern.
        /// </summary>
        private static void setPaint(GraphicsState state, bool stroke, ColorSpaceImpl colorSpace, double[] color)
        {
            if (stroke)
            {
                state.StrokeColorSpace = colorSpace;
                state.StrokeColor = color;
                state.StrokePattern = null;
            }
            else
            {
                state.FillColorSpace = colorSpace;
                state.FillColor = color;
                state.FillPattern = null;
            }
        }

        private static void paintXObject(IDocument document, ResourceDictionary resources,
            string name, IDrawOutput output, PageOperationContext context)
        {
            PdfStreamImpl stream = resources.GetXObjectStream(document, name);
            if (stream == null)
            {
                Log.Warn(string.Format(CultureInfo.InvariantCulture, "XObject {0} not found in resources", name));
                return;
            }

            PdfNameImpl subtype = document.GetName(stream["Subtype"]);
            string kind = subtype != null ? subtype.Value : null;
            // Images and forms in optional content hidden in this context are skipped. Subtypes
            // other than Image and Form draw nothing.
            if (kind == "Image" && !IsHiddenByOptionalContent(document, stream["OC"], context.HiddenGroups))
            {
                ImageImpl image = context.GetImage(document, stream);
                output.DrawImage(image, context);
            }
            else if (kind == "Form" && !IsHiddenByOptionalContent(document, stream["OC"], context.HiddenGroups))
            {
                paintForm(document, resources, stream, output, context);
            }
        }

        private static void paintForm(IDocument document, ResourceDictionary resources,
            PdfStreamImpl stream, IDrawOutput output, PageOperationContext context)
        {
            // A form that is already being drawn would draw itself without end.
            if (!context.BeginForm(stream))
            {
                Log.Warn(stream, "Form XObject {0} draws itself", stream.GetIdString());
                return;
            }

            try
            {
                XObjectImpl form = context.GetForm(document, stream);
                // The returned flag records whether a group was begun on the output. In that case
                // transparency is reset inside the saved state, and the group ends only after that
                // state is restored.
                bool group = beginFormGroup(document, stream, output, context);
                context.SaveState();
                output.SaveGraphicsState();
                if (group)
                    context.State.ResetTransparency();

                // /Matrix maps form space into the current user space.
                context.State.Ctm = PdfMatrix.Multiply(form.Matrix, context.State.Ctm);
                PdfMatrix patternMatrix = context.PatternMatrix;
                // PatternMatrix takes the form's CTM while its operations run and is put back
                // afterwards.
                context.PatternMatrix = context.State.Ctm;
                // The box clip is applied after the save, so the restore below removes it when the
                // form ends.
                clipToFormBox(document, stream, output, context);

                // A form without /Resources uses the caller's resources.
                ResourceDictionary formResources = form.Resources ?? resources;
                // Draw restores only down to its own entry depth, so a q left open inside the form
                // cannot undo the save made above.
                Draw(document, formResources, form.GetOperations(), output, context);

                context.PatternMatrix = patternMatrix;
                context.RestoreState();
                output.RestoreGraphicsState();
                if (group)
                    output.EndGroup(context);
            }
            finally
            {
                // EndForm runs even if drawing throws, which pairs it with the successful
                // BeginForm above.
                context.EndForm(stream);
            }
        }

        private static void paintInlineImage(IDocument document, ResourceDictionary resources,
            InlineImageOperation operation, IDrawOutput output, PageOperationContext context)
        {
            PdfStreamImpl stream = InlineImageNames.ToImageStream(document, operation.Dictionary, operation.Data);

            // A colour space name other than the device ones refers to the resources; the image
            // stream gets the object it names, so the image needs no resources later.
            PdfNameImpl csName = stream["ColorSpace"] as PdfNameImpl;
            if (csName != null && resources != null)
            {
                PdfObjectImpl named = resources.GetColorspace(document, csName.Value);
                if (named != null)
                    stream.Add("ColorSpace", named);
            }

            ImageImpl image = new ImageImpl(document, stream, operation.Data);
            output.DrawImage(image, context);
        }
    }
}
