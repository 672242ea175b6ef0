using System.Drawing;

using drawing = System.Drawing;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// GDI+ extensions for PdfSize.
    /// </summary>
    public static class PdfSizeGdiExtensions
    {
        /// <summary>
        /// Convert to a PointF.
        /// </summary>
        /// <param name="size">Size to convert</param>
        /// <returns>The converted point</returns>
        public static PointF ToPointF(this PdfSize size)
        {
            // Width becomes X and Height becomes Y, so the size acts as an offset from the origin.
            // Both are narrowed to float.
            return new PointF((float)size.Width, (float)size.Height);
        }

        /// <summary>
        /// Convert to a SizeF.
        /// </summary>
        /// <param name="size">Size to convert</param>
        /// <returns>The converted SizeF</returns>
        public static SizeF ToSizeF(this PdfSize size)
        {
            return new SizeF((float)size.Width, (float)size.Height);
        }

        /// <summary>
        /// Convert to a Size.
        /// </summary>
        /// <param name="size">Size to convert</param>
        /// <returns>The converted Size</returns>
        public static drawing::Size ToSize(this PdfSize size)
        {
            // The cast truncates toward zero, so 10.9 gives 10 and -2.7 gives -2. Out-of-range
            // values do not throw in an unchecked context.
            return new drawing::Size((int)size.Width, (int)size.Height);
        }
    }
}
