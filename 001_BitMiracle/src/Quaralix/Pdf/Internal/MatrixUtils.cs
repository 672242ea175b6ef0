using System;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    /// <summary>
    /// Matrix helpers beyond PdfMatrix: boxes through a matrix, and the GDI+ form of a matrix.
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

        /// <summary>
        /// The size of the upright box around a width × height box at the origin after the
        /// matrix, offsets left out.
        /// </summary>
        public static PdfSize TransformSize(PdfMatrix matrix, double width, double height)
        {
            PdfMatrix noOffset = new PdfMatrix(matrix.M11, matrix.M12, matrix.M21, matrix.M22, 0, 0);
            PdfRectangle bounds = TransformBounds(noOffset, 0, 0, width, height);
            return new PdfSize(bounds.Width, bounds.Height);
        }

        public static System.Drawing.Drawing2D.Matrix ToMatrix(PdfMatrix matrix)
        {
            return new System.Drawing.Drawing2D.Matrix(
                (float)matrix.M11, (float)matrix.M12,
                (float)matrix.M21, (float)matrix.M22,
                (float)matrix.OffsetX, (float)matrix.OffsetY);
        }
    }
}
