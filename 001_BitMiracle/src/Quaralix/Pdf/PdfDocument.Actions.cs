namespace BitMiracle.Quaralix.Pdf
{
    public sealed partial class PdfDocument
    {
        /// <summary>
        /// Creates an action that shows a page of this document.
        /// </summary>
        /// <param name="pageIndex">The index of the page.</param>
        /// <param name="y">The vertical position, in points below the top edge of the page,
        /// that is shown at the top of the window.</param>
        /// <returns>The new action.</returns>
        public PdfGoToAction CreateGoToPageAction(int pageIndex, double y)
        {
            return InternalDocument.CreateGoToPageAction(pageIndex, y).Public;
        }
    }
}
