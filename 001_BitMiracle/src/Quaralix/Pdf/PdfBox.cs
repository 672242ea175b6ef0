using BitMiracle.Quaralix.Pdf.Internal;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// A box in the PDF coordinate space, whose Y axis goes up: Top is above Bottom. The corners
    /// are ordered on creation, so Left &lt;= Right and Bottom &lt;= Top.
    /// </summary>
    public partial class PdfBox
    {
        private readonly PdfBoxImpl m_impl;

        /// <summary>
        /// Creates a box from two opposite corners, given in any order.
        /// </summary>
        public PdfBox(double left, double top, double right, double bottom)
        {
            m_impl = new PdfBoxImpl(left, bottom, right, top);
        }

        /// <summary>
        /// The left edge.
        /// </summary>
        public double Left
        {
            get { return m_impl.Left; }
        }

        /// <summary>
        /// The top edge, the larger Y.
        /// </summary>
        public double Top
        {
            get { return m_impl.Top; }
        }

        /// <summary>
        /// The right edge.
        /// </summary>
        public double Right
        {
            get { return m_impl.Right; }
        }

        /// <summary>
        /// The bottom edge, the smaller Y.
        /// </summary>
        public double Bottom
        {
            get { return m_impl.Bottom; }
        }

        /// <summary>
        /// The distance from the left to the right edge.
        /// </summary>
        public double Width
        {
            get { return m_impl.Width; }
        }

        /// <summary>
        /// The distance from the bottom to the top edge.
        /// </summary>
        public double Height
        {
            get { return m_impl.Height; }
        }

        /// <summary>
        /// Returns the box as a rectangle in the space of a page of the given height whose Y axis
        /// goes down from the top of the page.
        /// </summary>
        public PdfRectangle ToRectangle(double pageHeight)
        {
            return PdfBoxImpl.ToPageRectangle(m_impl, pageHeight);
        }

        public override string ToString()
        {
            return m_impl.ToString();
        }
    }
}
