using System;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    /// <summary>
    /// Matrix arithmetic in the PDF convention: [a b c d e f] = M11 M12 M21 M22 OffsetX OffsetY,
    /// a point maps to (a·x + c·y + e, b·x + d·y + f), and a matrix written with cm applies
    /// before the current one.
    /// </summary>
    internal static partial class MatrixUtils
    {
        public static PdfMatrix Identity
        {
            get { return new PdfMatrix(1, 0, 0, 1, 0, 0); }
        }

        /// <summary>
        /// The matrix that applies first, then then. For cm: Concat(operand, ctm).
        /// </summary>
        public static PdfMatrix Concat(PdfMatrix first, PdfMatrix then)
        {
            return new PdfMatrix(
                first.M11 * then.M11 + first.M12 * then.M21,
                first.M11 * then.M12 + first.M12 * then.M22,
                first.M21 * then.M11 + first.M22 * then.M21,
                first.M21 * then.M12 + first.M22 * then.M22,
                first.OffsetX * then.M11 + first.OffsetY * then.M21 + then.OffsetX,
                first.OffsetX * then.M12 + first.OffsetY * then.M22 + then.OffsetY);
        }

        public static PdfPoint TransformPoint(PdfMatrix matrix, double x, double y)
        {
            return new PdfPoint(
                matrix.M11 * x + matrix.M21 * y + matrix.OffsetX,
                matrix.M12 * x + matrix.M22 * y + matrix.OffsetY);
        }

        /// <summary>
        /// The smallest upright rectangle holding the given rectangle mapped through the matrix.
        /// X and Y are the lower-left corner in the target space.
        /// </summary>
        public static PdfRectangle TransformBounds(PdfMatrix matrix, double x, double y, double width, double height)
        {
            PdfPoint p1 = TransformPoint(matrix, x, y);
            PdfPoint p2 = TransformPoint(matrix, x + width, y);
            PdfPoint p3 = TransformPoint(matrix, x, y + height);
            PdfPoint p4 = TransformPoint(matrix, x + width, y + height);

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
