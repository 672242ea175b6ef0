using System.Collections.Generic;

using BitMiracle.Quaralix.Pdf.Internal.PageOperations;

namespace BitMiracle.Quaralix.Pdf
{
    public sealed partial class PdfPage
    {
        /// <summary>
        /// Returns each painting of an image on the page, in drawing order: image XObjects and
        /// inline images, in the page content and in the forms it draws, at any depth. An image
        /// painted twice is listed twice, with the same <see cref="PdfImage"/>.
        /// </summary>
        public IList<PdfPaintedImage> GetPaintedImages()
        {
            return PaintedImagesCollector.Collect(m_page);
        }
    }
}
