/*
 * Gives the image collector empty path, clip, shading and group calls, so only image drawing
 * records anything. It reports that it paints no marks and knows no clip bounds.
 */
namespace BitMiracle.Quaralix.Pdf.Internal.PageOperations
{
    internal sealed partial class PaintedImagesCollector
    {
        public bool PaintsMarks
        {
            get { return false; }
        }

        public void FillPath(PagePath path, bool evenOdd, PageOperationContext context)
        {
        }

        public void StrokePath(PagePath path, PageOperationContext context)
        {
        }

        public void ClipPath(PagePath path, bool evenOdd, bool stroke, PageOperationContext context)
        {
        }

        public void PaintShading(ShadingImpl shading, PageOperationContext context)
        {
        }

        public bool GetClipBounds(PdfMatrix matrix, out PdfRectangle bounds)
        {
            // No clip is tracked, so there are no bounds to give; the out parameter is set only
            // because it must be assigned.
            bounds = null;
            return false;
        }

        public void BeginGroup(bool isolated, bool knockout, PageOperationContext context)
        {
        }

        public void EndGroup(PageOperationContext context)
        {
        }
    }
}
