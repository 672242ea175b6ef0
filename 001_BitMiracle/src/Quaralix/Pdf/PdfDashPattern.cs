using System;

using BitMiracle.Quaralix.Pdf.Internal;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// The pattern of dashes and gaps a pen draws lines with.
    /// </summary>
    public sealed partial class PdfDashPattern
    {
        private readonly DashPatternImpl m_pattern;

        /// <summary>
        /// Creates a dash pattern.
        /// </summary>
        /// <param name="dashArray">The lengths of alternating dashes and gaps, in points; empty
        /// for solid lines.</param>
        /// <param name="phase">The distance into the pattern at which a line starts.</param>
        public PdfDashPattern(double[] dashArray, double phase)
            : this(new DashPatternImpl(dashArray, phase))
        {
            if (dashArray == null)
                throw new ArgumentNullException(nameof(dashArray));
        }

        internal PdfDashPattern(DashPatternImpl pattern)
        {
            m_pattern = pattern;
        }

        internal DashPatternImpl Impl
        {
            get { return m_pattern; }
        }
    }
}
