using System;
using System.Globalization;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// A rectangle given by the location of its top-left corner, its width and its height, in a
    /// coordinate space whose Y axis goes down (Top = Y, Bottom = Y + Height).
    /// </summary>
    public partial class PdfRectangle
    {
        private double m_x;
        private double m_y;
        private double m_width;
        private double m_height;

        /// <summary>
        /// Creates an empty rectangle at (0, 0).
        /// </summary>
        public PdfRectangle()
        {
        }

        /// <summary>
        /// Creates a rectangle from its top-left corner and its size.
        /// </summary>
        public PdfRectangle(double x, double y, double width, double height)
        {
            m_x = x;
            m_y = y;
            m_width = width;
            m_height = height;
        }

        /// <summary>
        /// Creates a rectangle from its top-left corner and its size.
        /// </summary>
        public PdfRectangle(PdfPoint location, PdfSize size)
            : this(location.X, location.Y, size.Width, size.Height)
        {
        }

        /// <summary>
        /// The X coordinate of the top-left corner.
        /// </summary>
        public double X
        {
            get { return m_x; }
            set { m_x = value; }
        }

        /// <summary>
        /// The Y coordinate of the top-left corner.
        /// </summary>
        public double Y
        {
            get { return m_y; }
            set { m_y = value; }
        }

        /// <summary>
        /// The width.
        /// </summary>
        public double Width
        {
            get { return m_width; }
            set { m_width = value; }
        }

        /// <summary>
        /// The height.
        /// </summary>
        public double Height
        {
            get { return m_height; }
            set { m_height = value; }
        }

        /// <summary>
        /// The left edge: X.
        /// </summary>
        public double Left
        {
            get { return m_x; }
        }

        /// <summary>
        /// The top edge: Y.
        /// </summary>
        public double Top
        {
            get { return m_y; }
        }

        /// <summary>
        /// The right edge: X + Width.
        /// </summary>
        public double Right
        {
            get { return m_x + m_width; }
        }

        /// <summary>
        /// The bottom edge: Y + Height.
        /// </summary>
        public double Bottom
        {
            get { return m_y + m_height; }
        }

        /// <summary>
        /// The top-left corner.
        /// </summary>
        public PdfPoint Location
        {
            get { return new PdfPoint(m_x, m_y); }
            set
            {
                m_x = value.X;
                m_y = value.Y;
            }
        }

        /// <summary>
        /// The width and the height.
        /// </summary>
        public PdfSize Size
        {
            get { return new PdfSize(m_width, m_height); }
            set
            {
                m_width = value.Width;
                m_height = value.Height;
            }
        }

        /// <summary>
        /// True when the width or the height is not positive.
        /// </summary>
        public bool IsEmpty
        {
            get { return m_width <= 0 || m_height <= 0; }
        }

        /// <summary>
        /// Creates a rectangle from its edges.
        /// </summary>
        public static PdfRectangle FromLTRB(double left, double top, double right, double bottom)
        {
            return new PdfRectangle(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// Returns the common part of both rectangles, or an empty rectangle at (0, 0) when they
        /// do not overlap.
        /// </summary>
        public static PdfRectangle Intersect(PdfRectangle a, PdfRectangle b)
        {
            double left = Math.Max(a.Left, b.Left);
            double right = Math.Min(a.Right, b.Right);
            double top = Math.Max(a.Top, b.Top);
            double bottom = Math.Min(a.Bottom, b.Bottom);
            if (right >= left && bottom >= top)
                return FromLTRB(left, top, right, bottom);

            return new PdfRectangle();
        }

        /// <summary>
        /// True when the point is inside; the left and top edges count as inside, the right and
        /// bottom edges do not.
        /// </summary>
        public bool Contains(double x, double y)
        {
            return m_x <= x && x < m_x + m_width && m_y <= y && y < m_y + m_height;
        }

        /// <summary>
        /// Grows the rectangle by the given amounts on each side.
        /// </summary>
        public void Inflate(double width, double height)
        {
            m_x -= width;
            m_y -= height;
            m_width += 2 * width;
            m_height += 2 * height;
        }

        /// <summary>
        /// Moves the rectangle by the given amounts.
        /// </summary>
        public void Offset(double x, double y)
        {
            m_x += x;
            m_y += y;
        }

        public override bool Equals(object obj)
        {
            PdfRectangle other = obj as PdfRectangle;
            if (other == null)
                return false;

            return m_x == other.m_x && m_y == other.m_y && m_width == other.m_width && m_height == other.m_height;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 23 + m_x.GetHashCode();
                hash = hash * 23 + m_y.GetHashCode();
                hash = hash * 23 + m_width.GetHashCode();
                return hash * 23 + m_height.GetHashCode();
            }
        }

        public override string ToString()
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "{{X={0}, Y={1}, Width={2}, Height={3}}}",
                m_x, m_y, m_width, m_height);
        }
    }
}
