using System.Drawing;

namespace BitMiracle.Quaralix.Pdf.Gdi
{
    /// <summary>
    /// Contains extension methods for <see cref="PdfBox"/>.
    /// </summary>
    public static class PdfBoxGdiExtensions
    {
        /// <summary>
        /// Converts a given <see cref="PdfBox"/> to <see cref="RectangleF"/>.
        /// </summary>
        /// <param name="box">The box to convert.</param>
        /// <param name="pageHeight">Height of the page containing the box.</param>
        /// <returns>An instance of <see cref="RectangleF"/>.</returns>
        public static RectangleF ToRectangleF(this PdfBox box, double pageHeight)
        {
            // The page height is passed on so the box can be converted with the page's vertical
            // orientation taken into account.
            return box.ToRectangle(pageHeight).ToRectangleF();
        }
    }
}
