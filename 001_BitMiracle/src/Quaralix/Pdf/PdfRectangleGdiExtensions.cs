using System;
using System.Drawing;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// GDI/GDI+-specific extension methods for <see cref="PdfRectangle"/> struct.
    /// </summary>
    public static class PdfRectangleGdiExtensions
    {
        /// <overloads>
        /// <summary>
        /// Determines whether the rectangle contains the specified point defined by GDI structure.
        /// </summary>
        /// </overloads>
        ///<summary>
        /// Determines whether the rectangle contains the specified point.
        ///</summary>
        ///<param name="rect">
        /// This rectangle.
        ///</param>
        ///<param name="pt">
        /// The point to test.
        ///</param>
        ///<returns>
        /// <b>true</b> if this rectangle contains the specified point; otherwise, <b>false</b>.
        ///</returns>
        public static bool Contains(this PdfRectangle rect, PointF pt)
        {
            // Float coordinates widen to double without loss, so the result matches the
            // double-based Contains overload for the same point.
            return rect.Contains(pt.X, pt.Y);
        }

        /// <summary>
        /// Determines whether the rectangle contains the specified rectangle.
        /// </summary>
        /// <param name="thisRect">This rectangle.</param>
        /// <param name="rect">The rectangle defined by GDI implementation to test.</param>
        /// <returns>
        /// <b>true</b> if this rectangle contains the specified rectangle; otherwise, <b>false</b>.
        /// </returns>
        public static bool Contains(this PdfRectangle thisRect, RectangleF rect)
        {
            // Casting to double before the addition computes the GDI rectangle's far edges in
            // double, the same as this rectangle's edges. All comparisons are inclusive, so
            // touching edges still count as contained. For example, this X=0, Width=100 and rect
            // X=100, Width=0 gives 0<=100 and 100<=100, which is true.
            return thisRect.X <= rect.X &&
                   (double)rect.X + rect.Width <= thisRect.X + thisRect.Width &&
                   thisRect.Y <= rect.Y &&
                   (double)rect.Y + rect.Height <= thisRect.Y + thisRect.Height;
        }

        /// <overloads>
        /// <summary>
        /// Inflates this rectangle by the specified amounts.
        /// </summary>
        /// </overloads>
        /// <summary>
        /// Inflates this rectangle by the specified size.
        /// </summary>
        /// <param name="rect">
        /// This rectangle.
        /// </param>
        /// <param name="size">
        /// Specifies the amount inflate this rectangle.
        /// </param>
        /// <remarks>
        /// Following code illustrates how to inflate
        /// <see cref="PdfRectangle"/>.
        /// <code language="cs">
        /// <![CDATA[
        ///     PdfRectangle rect = new PdfRectangle(0, 0, 200, 200);
        ///     rect.Inflate(new SizeF(40, 20));
        ///
        ///     rect.Inflate(50, 0);]]></code>
        /// </remarks>
        /// <seealso cref="Offset(PdfRectangle, PointF)"/>
        /// <seealso cref="PdfRectangle.Offset(double, double)"/>
        public static void Inflate(this PdfRectangle rect, SizeF size)
        {
            // The float components widen to double, so this gives the same result as calling
            // Inflate(double, double) with the same values.
            rect.Inflate((double)size.Width, (double)size.Height);
        }

        /// <summary>
        /// Replaces the coordinates of this rectangle with the coordinates of the
        /// intersection of this rectangle and the specified rectangle defined by GDI structure.
        /// </summary>
        /// <param name="thisRect">This rectangle.</param>
        /// <param name="rect">The rectangle defined by GDI to intersect with.</param>
        /// <seealso cref="PdfRectangle.Intersect(PdfRectangle)"/>
        /// <seealso cref="PdfRectangle.Intersect(PdfRectangle, PdfRectangle)"/>
        public static void Intersect(this PdfRectangle thisRect, RectangleF rect)
        {
            // The GDI rectangle is widened to a PdfRectangle so the existing double-precision
            // Intersect can be reused rather than repeating the edge arithmetic.
            PdfRectangle result = PdfRectangle.Intersect(new PdfRectangle(rect.X, rect.Y, rect.Width, rect.Height), thisRect);
            // The four fields are copied one by one from the intersection result.
            thisRect.X = result.X;
            thisRect.Y = result.Y;
            thisRect.Width = result.Width;
            thisRect.Height = result.Height;
        }

        /// <summary>
        /// Determines if the specified rectangle intersects with this rectangle.
        /// </summary>
        /// <param name="thisRect">This rectangle.</param>
        /// <param name="rect">The rectangle defined by GDI to test.</param>
        /// <returns>True if this rectangle intersects with <paramref name="rect" />. </returns>
        public static bool IntersectsWith(this PdfRectangle thisRect, RectangleF rect)
        {
            // Unlike Contains, these comparisons are strict, so rectangles that only share an edge
            // do not intersect. For example, this X=0, Width=100 and rect X=100 gives 100<100,
            // which is false. The casts to double keep the float edge sums in the same precision
            // as this rectangle's edges.
            return (rect.X < thisRect.X + thisRect.Width) &&
                    (thisRect.X < (double)rect.X + rect.Width) &&
                    (rect.Y < thisRect.Y + thisRect.Height) &&
                    (thisRect.Y < (double)rect.Y + rect.Height);
        }

        /// <overloads>
        /// <summary>
        /// Adjusts the location of this rectangle by the specified amount.
        /// </summary>
        /// </overloads>
        /// <summary>
        /// Adjusts the location of this rectangle by the specified point.
        /// </summary>
        /// <param name="rect">
        /// This rectangle.
        /// </param>
        /// <param name="pos">
        /// Specifies a position for this rectangle.
        /// </param>
        /// <seealso cref="PdfRectangle.Offset(double, double)"/>
        /// <seealso cref="PdfRectangle.Inflate(double, double)"/>
        /// <seealso cref="Inflate(PdfRectangle, SizeF)"/>
        public static void Offset(this PdfRectangle rect, PointF pos)
        {
            // The point's components widen to double, so this behaves like Offset(double, double)
            // with the same values.
            rect.Offset((double)pos.X, (double)pos.Y);
        }

        /// <summary>
        /// Converts a <see cref="PdfRectangle"/> into a GDI object.
        /// </summary>
        /// <param name="rect">
        /// This rectangle.
        /// </param>
        /// <returns>
        /// <see cref="RectangleF"/> object that has same location and size as the current
        /// rectangle.
        /// </returns>
        public static RectangleF ToRectangleF(this PdfRectangle rect)
        {
            // Location and size are narrowed from double to float separately. Values beyond float
            // precision are rounded, so converting back may not give the original rectangle.
            return new RectangleF(rect.Location.ToPointF(), rect.Size.ToSizeF());
        }
    }
}
