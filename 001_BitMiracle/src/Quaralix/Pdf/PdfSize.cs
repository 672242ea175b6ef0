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

        public PdfSize(double width, double height)
        {
            m_width = width;
            m_height = height;
        }

        public double Width
        {
            get { return m_width; }
            set { m_width = value; }
        }

        public double Height
        {
            get { return m_height; }
            set { m_height = value; }
        }

        /// <summary>
        /// True when both the width and the height are zero.
        /// </summary>
        public bool IsEmpty
        {
            get { return m_width == 0 && m_height == 0; }
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{{Width={0}, Height={1}}}", m_width, m_height);
        }
    }
}
