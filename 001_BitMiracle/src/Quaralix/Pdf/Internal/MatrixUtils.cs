using System;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    /// <summary>
    /// Matrix helpers beyond PdfMatrix: boxes through a matrix.
    /// </summary>
    internal static partial class MatrixUtils
    {
        /// <summary>
        /// The smallest upright rectangle holding the given rectangle mapped through the matrix.
        /// X and Y are the lower-left corner in the target space.
        /// </summary>
        public static PdfRectangle TransformBounds(PdfMatrix matrix, double x, double y, double width, double height)
        {
            PdfPoint p1 = matrix.Transform(x, y);
            PdfPoint p2 = matrix.Transform(x + width, y);
            PdfPoint p3 = matrix.Transform(x, y + height);
            PdfPoint p4 = matrix.Transform(x + width, y + height);

            double left = Math.Min(Math.Min(p1.X, p2.X), Math.Min(p3.X, p4.X));
            double right = Math.Max(Math.Max(p1.X, p2.X), Math.Max(p3.X, p4.X));
            double bottom = Math.Min(Math.Min(p1.Y, p2.Y), Math.Min(p3.Y, p4.Y));
            double top = Math.Max(Math.Max(p1.Y, p2.Y), Math.Max(p3.Y, p4.Y));
            return new PdfRectangle(left, bottom, right - left, top - bottom);
        }
    }
}
