using System.Globalization;
using System.Text;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    /// <summary>
    /// A line dash pattern: the lengths of alternating dashes and gaps, and the distance into the
    /// pattern at which a line starts. An empty array draws solid lines.
    /// </summary>
    internal partial class DashPatternImpl
    {
        private readonly double[] m_dashes;
        private readonly double m_phase;
        private PdfDashPattern m_public;

        public DashPatternImpl(double[] dashes, double phase)
        {
            m_dashes = dashes != null ? (double[])dashes.Clone() : new double[0];
            m_phase = phase;
        }

        public PdfDashPattern Public
        {
            get
            {
                if (m_public == null)
                    m_public = new PdfDashPattern(this);

                return m_public;
            }
        }

        /// <summary>
        /// The content-stream text that sets this pattern, for example "[3 2] 0 d".
        /// </summary>
        public string GetSetOperation()
        {
            StringBuilder sb = new StringBuilder("[");
            for (int i = 0; i < m_dashes.Length; i++)
            {
                if (i > 0)
                    sb.Append(' ');

                sb.Append(m_dashes[i].ToString(CultureInfo.InvariantCulture));
            }

            sb.Append("] ");
            sb.Append(m_phase.ToString(CultureInfo.InvariantCulture));
            sb.Append(" d");
            return sb.ToString();
        }
    }
}
