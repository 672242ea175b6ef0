using System.Drawing;

namespace BitMiracle.Quaralix.Pdf.Gdi
{
    /// <summary>
    /// Contains extension methods for <see cref="PdfSize"/>.
    /// </summary>
    public static class PdfSizeGdiExtensions
    {
        /// <summary>
        /// Converts a given <see cref="PdfSize"/> to <c>PointF</c>.
        /// </summary>
        /// <param name="size">The size to convert.</param>
        /// <returns>An instance of <c>PointF</c>.</returns>
        public static PointF ToPointF(this PdfSize size)
        {
            // This treats the width as X and the height as Y.
            return new PointF((float)size.Width, (float)size.Height);
        }

        /// <summary>
        /// Converts a given <see cref="PdfSize"/> to <c>SizeF</c>.
        /// </summary>
        /// <param name="size">The size to convert.</param>
        /// <returns>An instance of <c>SizeF</c>.</returns>
        public static SizeF ToSizeF(this PdfSize size)
        {
            // Width and height are narrowed from double to float.
            return new SizeF((float)size.Width, (float)size.Height);
        }

        /// <summary>
        /// Converts a given <see cref="PdfSize"/> to <c>Size</c>.
        /// </summary>
        /// <param name="size">The size to convert.</param>
        /// <returns>An instance of <c>Size</c>.</returns>
        public static Size ToSize(this PdfSize size)
        {
            // The int cast truncates toward zero, so a width of 10.9 becomes 10 and -0.5 becomes
            // 0.
            return new Size((int)size.Width, (int)size.Height);
        }
    }
}
