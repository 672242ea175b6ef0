using System.Drawing;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// GDI/GDI+-specific extension methods for <see cref="PdfPage"/> class.
    /// </summary>
    public static class PdfPageGdiExtensions
    {
        /// <summary>
        /// Draws the page on the specified <see cref="Graphics"/>.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="g">The GDI+ drawing surface to draw the page on.</param>
        public static void Draw(this PdfPage page, Graphics g)
        {
            // No transform, clip or scaling is set here, so the page is drawn with whatever state
            // the caller has already applied to g.
            page.InternalPage.Draw(g);
        }
    }
}
