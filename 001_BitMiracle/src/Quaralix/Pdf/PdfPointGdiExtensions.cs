using System.Drawing;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// GDI+ extensions for PdfPoint.
    /// </summary>
    public static class PdfPointGdiExtensions
    {
        /// <summary>
        /// Convert to a PointF.
        /// </summary>
        /// <param name="pt">Point to convert.</param>
        /// <returns>The converted PointF.</returns>
        public static PointF ToPointF(this PdfPoint pt)
        {
            // Narrowing double to float keeps only about seven significant digits. Values beyond
            // float range become infinity instead of throwing.
            return new PointF((float)pt.X, (float)pt.Y);
        }
    }
}
