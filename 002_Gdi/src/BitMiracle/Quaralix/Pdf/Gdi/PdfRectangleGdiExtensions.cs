using System.Drawing;

namespace BitMiracle.Quaralix.Pdf.Gdi
{
    /// <summary>
    /// Contains extension methods for <see cref="PdfRectangle"/>.
    /// </summary>
    public static class PdfRectangleGdiExtensions
    {
        /// <summary>
        /// Determines whether the specified point is located within this instance.
        /// </summary>
        /// <param name="rect">The rectangle.</param>
        /// <param name="pt"><c>PointF</c></param>
        /// <returns>
        ///   <b>true</b> if specified point is located within this instance; otherwise, <b>false</b>.
        /// </returns>
        public static bool Contains(this PdfRectangle rect, PointF pt)
        {
            // The PointF float coordinates are widened and handed to the rectangle's own Contains.
            return rect.Contains(pt.X, pt.Y);
        }

        /// <summary>
        /// Determines whether this instance contains the specified <c>RectangleF</c>.
        /// </summary>
        /// <param name="thisRect">The rectangle to test.</param>
        /// <param name="rect"><c>RectangleF</c> to test.</param>
        /// <returns>
        ///   <b>true</b> if this instance contains the specified rectangle; otherwise, <b>false</b>.
        /// </returns>
        public static bool Contains(this PdfRectangle thisRect, RectangleF rect)
        {
            // The edges are inclusive: a rectangle that matches this one exactly counts as
            // contained. Right and bottom edges are computed in double to avoid float rounding.
            return (thisRect.X <= rect.X) && ((double)rect.X + rect.Width <= (thisRect.X + thisRect.Width)) &&
                   (thisRect.Y <= rect.Y) && ((double)rect.Y + rect.Height <= (thisRect.Y + thisRect.Height));
        }

        /// <summary>
        /// Inflates the specified rectangle by the specified size.
        /// </summary>
        /// <param name="rect">Original rectangle.</param>
        /// <param name="size">How much to inflate.</param>
        public static void Inflate(this PdfRectangle rect, SizeF size)
        {
            rect.Inflate(size.Width, size.Height);
        }

        /// <summary>
        /// Replaces original rectangle with the intersection of it and another rectangle.
        /// </summary>
        /// <param name="thisRect">Original rectangle.</param>
        /// <param name="rect">Rectangle which will be used to create intersection.</param>
        public static void Intersect(this PdfRectangle thisRect, RectangleF rect)
        {
            // The result is written back field by field because this method changes the receiver
            // in place.
            PdfRectangle intersection = PdfRectangle.Intersect(new PdfRectangle(rect.X, rect.Y, rect.Width, rect.Height), thisRect);
            thisRect.X = intersection.X;
            thisRect.Y = intersection.Y;
            thisRect.Width = intersection.Width;
            thisRect.Height = intersection.Height;
        }

        /// <summary>
        /// Determines if this rectangle intersects with <c>RectangleF</c>.
        /// </summary>
        /// <param name="thisRect">The rectangle to test.</param>
        /// <param name="rect"><c>RectangleF</c> to test.</param>
        /// <returns>
        ///   <b>true</b> if there is any intersection; otherwise <b>false</b>.
        /// </returns>
        public static bool IntersectsWith(this PdfRectangle thisRect, RectangleF rect)
        {
            // The comparisons are strict, so rectangles that only share an edge do not intersect.
            return (rect.X < (thisRect.X + thisRect.Width)) && (thisRect.X < ((double)rect.X + rect.Width)) &&
                   (rect.Y < (thisRect.Y + thisRect.Height)) && (thisRect.Y < ((double)rect.Y + rect.Height));
        }

        /// <summary>
        /// Offsets the location of rectangle by the specified amount.
        /// </summary>
        /// <param name="rect">Original rectangle.</param>
        /// <param name="pos">The amount to offset the location.</param>
        public static void Offset(this PdfRectangle rect, PointF pos)
        {
            // The float components are widened and passed on to the rectangle's own Offset.
            rect.Offset(pos.X, pos.Y);
        }

        /// <summary>
        /// Converts a given <see cref="PdfRectangle"/> to <c>RectangleF</c>.
        /// </summary>
        /// <param name="rect">The rectangle to convert.</param>
        /// <returns>An instance of <c>RectangleF</c>.</returns>
        public static RectangleF ToRectangleF(this PdfRectangle rect)
        {
            // Both location and size go through float conversion, with the same loss of precision
            // as the individual conversions.
            return new RectangleF(rect.Location.ToPointF(), rect.Size.ToSizeF());
        }
    }
}
