using System.Globalization;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// A width and a height.
    /// </summary>
    public partial struct PdfSize
    {
        private double m_width;
        private double m_height;

        /// <summary>
        /// Creates a size.
        /// </summary>
        public PdfSize(double width, double height)
        {
            m_width = width;
            m_height = height;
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

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{{Width={0}, Height={1}}}", m_width, m_height);
        }
    }
}
