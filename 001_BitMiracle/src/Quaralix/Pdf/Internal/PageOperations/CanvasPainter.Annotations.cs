/*
 * Draws an annotation's normal appearance stream by fitting the form's transformed BBox onto the
 * annotation's Rect and painting the form under that extra transform. Nothing is drawn when the
 * annotation is flagged hidden or no-view, is hidden by optional content, or lacks a usable
 * appearance stream, Rect or BBox.
 */
using System;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.PageOperations
{
    /// <summary>
    /// The normal appearance streams of annotations, placed on their /Rect.
    /// </summary>
    internal static partial class CanvasPainter
    {
        private const int HiddenFlag = 2;
        private const int NoViewFlag = 32;

        public static void DrawAnnotation(IDocument document, PdfDictionaryImpl annotation,
            IDrawOutput output, PageOperationContext context)
        {
            if (annotation == null)
                return;

            PdfNumberImpl flags = document.GetNumber(annotation["F"]);
            if (flags != null && (flags.IntValue & (HiddenFlag | NoViewFlag)) != 0)
                return;

            if (IsHiddenByOptionalContent(document, annotation["OC"], context.HiddenGroups))
                return;

            // /AP/N is either one stream or a dictionary of appearance states.
            PdfDictionaryImpl appearances = document.GetDictionary(annotation["AP"]);
            PdfObjectImpl normal = appearances != null ? document.GetDirectObject(appearances["N"]) : null;
            PdfStreamImpl stream = normal as PdfStreamImpl;
            // With a state dictionary but no /AS, the stream stays null and nothing is drawn.
            if (stream == null && normal is PdfDictionaryImpl)
            {
                // Appearance states: the one /AS names.
                PdfNameImpl state = document.GetName(annotation["AS"]);
                if (state != null)
                    stream = document.GetStream(((PdfDictionaryImpl)normal)[state.Value]);
            }

            PdfArrayImpl rectArray = document.GetArray(annotation["Rect"]);
            PdfArrayImpl bboxArray = stream != null ? document.GetArray(stream["BBox"]) : null;
            if (stream == null || rectArray == null || rectArray.Count != 4 || bboxArray == null || bboxArray.Count != 4)
                return;

            double[] rect = rectArray.ToDoubles(document);
            double[] bbox = bboxArray.ToDoubles(document);
            XObjectImpl form = context.GetForm(document, stream);

            // The box transformed by the form matrix is fitted onto the rectangle.
            PdfRectangle box = MatrixUtils.TransformBounds(form.Matrix, bbox[0], bbox[1], bbox[2] - bbox[0], bbox[3] - bbox[1]);
            // An empty box would make box.Width or box.Height zero in the scale divisions below.
            if (box.IsEmpty)
                return;

            // Rect corners may come in any order, so the lower-left is taken with Min. Example:
            // Rect [300 250 100 200] with box (0, 0, 100, 25) gives sx = 2, sy = 2 and a
            // translation of (100, 200).
            double rx = Math.Min(rect[0], rect[2]), ry = Math.Min(rect[1], rect[3]);
            double sx = Math.Abs(rect[2] - rect[0]) / box.Width;
            double sy = Math.Abs(rect[3] - rect[1]) / box.Height;
            PdfMatrix fit = new PdfMatrix(sx, 0, 0, sy, rx - box.X * sx, ry - box.Y * sy);

            // Both the context and the output are saved, so the fitted CTM applies only to this
            // annotation.
            context.SaveState();
            output.SaveGraphicsState();
            context.State.Ctm = PdfMatrix.Multiply(fit, context.State.Ctm);
            paintForm(document, null, stream, output, context);
            context.RestoreState();
            output.RestoreGraphicsState();
        }
    }
}
