using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Pdf.Internal.PageOperations;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    /// <summary>
    /// The marks a drawing device paints: paths, clips, shadings and transparency groups. Colours,
    /// alpha, blend mode and soft mask are read from context.State; coordinates are in the user
    /// space of context.State.Ctm.
    /// </summary>
    internal partial interface IDrawOutput
    {
        /// <summary>
        /// False for a device that only watches (the painter then skips paths, text and
        /// shadings).
        /// </summary>
        bool PaintsMarks { get; }

        void FillPath(PagePath path, bool evenOdd, PageOperationContext context);
        void StrokePath(PagePath path, PageOperationContext context);

        /// <summary>
        /// Intersects the clip with the path (or, when <paramref name="stroke"/> is true, with
        /// the area its stroke covers).
        /// </summary>
        void ClipPath(PagePath path, bool evenOdd, bool stroke, PageOperationContext context);

        /// <summary>
        /// Paints the shading over the whole clip; the shading space is the user space of the
        /// CTM.
        /// </summary>
        void PaintShading(ShadingImpl shading, PageOperationContext context);

        /// <summary>
        /// The bounds of the clip in the user space of the matrix; false when nothing is visible.
        /// </summary>
        bool GetClipBounds(PdfMatrix matrix, out PdfRectangle bounds);

        /// <summary>
        /// Starts a transparency group (a form with /Group, or a form painted under a soft mask
        /// or a blend mode): what is painted until EndGroup is composited as one object, with
        /// the alpha, blend mode and soft mask of the state given here.
        /// </summary>
        void BeginGroup(bool isolated, bool knockout, PageOperationContext context);
        void EndGroup(PageOperationContext context);
    }
}
