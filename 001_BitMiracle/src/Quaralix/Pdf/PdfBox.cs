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

        public PdfBox(double left, double top, double right, double bottom)
        {
            m_impl = new PdfBoxImpl(left, bottom, right, top);
        }

        internal PdfBox(PdfBoxImpl impl)
        {
            m_impl = impl;
        }

        public double Left
        {
            get { return m_impl.Left; }
        }

        public double Top
        {
            get { return m_impl.Top; }
        }

        public double Right
        {
            get { return m_impl.Right; }
        }

        public double Bottom
        {
            get { return m_impl.Bottom; }
        }

        public double Width
        {
            get { return m_impl.Width; }
        }

        public double Height
        {
            get { return m_impl.Height; }
        }

        internal PdfBoxImpl Impl
        {
            get { return m_impl; }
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
