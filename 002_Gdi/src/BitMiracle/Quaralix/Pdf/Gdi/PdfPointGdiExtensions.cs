using System.Drawing;

namespace BitMiracle.Quaralix.Pdf.Gdi
{
    /// <summary>
    /// Contains extension methods for <see cref="PdfPoint"/>.
    /// </summary>
    public static class PdfPointGdiExtensions
    {
        /// <summary>
        /// Converts a given <see cref="PdfPoint"/> to <c>PointF</c>.
        /// </summary>
        /// <param name="pt">The point to convert.</param>
        /// <returns>An instance of <c>PointF</c>.</returns>
        public static PointF ToPointF(this PdfPoint pt)
        {
            // The double-to-float conversion can lose precision for large or very finely
            // fractional coordinates.
            return new PointF((float)pt.X, (float)pt.Y);
        }
    }
}
