using System.Globalization;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// A point given by its X and Y coordinates.
    /// </summary>
    public partial struct PdfPoint
    {
        private double m_x;
        private double m_y;

        /// <summary>
        /// Creates a point.
        /// </summary>
        public PdfPoint(double x, double y)
        {
            m_x = x;
            m_y = y;
        }

        /// <summary>
        /// The X coordinate.
        /// </summary>
        public double X
        {
            get { return m_x; }
            set { m_x = value; }
        }

        /// <summary>
        /// The Y coordinate.
        /// </summary>
        public double Y
        {
            get { return m_y; }
            set { m_y = value; }
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{{X={0}, Y={1}}}", m_x, m_y);
        }
    }
}
