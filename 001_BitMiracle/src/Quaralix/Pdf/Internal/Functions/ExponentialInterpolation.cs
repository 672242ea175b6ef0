/*
 * Evaluates a one-input exponential interpolation function. The input is clamped to a two-value
 * domain and raised to the exponent, then used to blend each output component between C0 and C1.
 * The result is clamped to a per-component range when one was given. The constructor validates
 * every array up front, so Calculate can rely on C0 and C1 having equal, nonzero length and on an
 * ordered domain. Properties expose the arrays wrapped as read-only collections.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;

namespace BitMiracle.Quaralix.Pdf.Internal.Functions
{
    class ExponentialInterpolation : Function
    {
        private double m_exponent;
        private double[] m_c0;
        private double[] m_c1;
        private double[] m_domain;
        /// <summary>
        /// Null when no range was given; otherwise it holds one min/max pair per output component.
        /// </summary>
        private double[] m_range;

        public ExponentialInterpolation(double exponent, double[] c0, double[] c1, double[] domain, double[] range)
        {
            m_exponent = exponent;

            check(c0, c1);
            m_c0 = c0;
            m_c1 = c1;

            if (domain == null)
                throw new ArgumentNullException("domain");
            if (domain.Length != 2)
                throw new ArgumentException("Domain array must contain 2 values", "domain");
            if (domain[0] > domain[1])
                throw new ArgumentException("domain[0] must be less than or equal to domain[1]", "domain");
            m_domain = domain;

            // A range is optional, but when present it must hold one ordered pair for each
            // component of C0.
            if (range != null)
                checkRange(range, m_c0.Length);
            m_range = range;
        }

        public double Exponent
        {
            get { return m_exponent; }
        }

        public override int OutputCount
        {
            get { return m_c0.Length; }
        }

        public ReadOnlyCollection<double> C0
        {
            get { return new ReadOnlyCollection<double>(m_c0); }
        }

        public ReadOnlyCollection<double> C1
        {
            get { return new ReadOnlyCollection<double>(m_c1); }
        }

        public ReadOnlyCollection<double> Domain
        {
            get { return new ReadOnlyCollection<double>(m_domain); }
        }

        public ReadOnlyCollection<double> Range
        {
            get
            {
                if (m_range == null)
                    return null;

                return new ReadOnlyCollection<double>(m_range);
            }
        }

        /// <summary>
        /// Only input[0] is read. For example, with C0 = [0], C1 = [10], exponent 2, domain [0 1]
        /// and an input of 0.5, the output is 0 + 0.25 × (10 − 0) = 2.5.
        /// </summary>
        public override double[] Calculate(params double[] input)
        {
            double x = clipInputByDomain(input[0]);
            double[] output = new double[OutputCount];

            // Inputs equal to 0 or 1 by AreNumbersEqual return copies of C0 or C1 directly,
            // without range clipping.
            if (Utils.AreNumbersEqual(x, 0))
            {
                Array.Copy(m_c0, output, OutputCount);
                return output;
            }

            if (Utils.AreNumbersEqual(x, 1))
            {
                Array.Copy(m_c1, output, OutputCount);
                return output;
            }

            for (int j = 0; j < output.Length; j++)
                output[j] = C0[j] + Math.Pow(x, m_exponent) * (C1[j] - C0[j]);

            return clipOutputByRange(output);
        }

        private static void check(double[] c0, double[] c1)
        {
            if (c0 == null)
                throw new ArgumentNullException("c0");
            if (c1 == null)
                throw new ArgumentNullException("c1");
            if (c0.Length == 0)
                throw new ArgumentException("C0 array can't be empty", "c0");
            if (c1.Length == 0)
                throw new ArgumentException("C1 array can't be empty", "c1");
            if (c0.Length != c1.Length)
                throw new ArgumentException("C0 and C1 array must have the same length");
        }

        private static void checkRange(double[] range, int componentCount)
        {
            // Two values per component, so 3 components need 6 values, ordered as min0 max0 min1
            // max1 min2 max2.
            int needLength = 2 * componentCount;
            if (range.Length != needLength)
            {
                string msg = string.Format(
                    CultureInfo.InvariantCulture, "Range array must contain {0} values", needLength);
                throw new ArgumentException(msg);
            }

            for (int j = 0; j < componentCount; j++)
            {
                if (range[2 * j] > range[2 * j + 1])
                    throw new ArgumentException("Range[2 * j] must be less than or equal to Range[2 * j + 1]");
            }
        }

        private double clipInputByDomain(double x)
        {
            if (x < m_domain[0])
                x = m_domain[0];

            if (x > m_domain[1])
                x = m_domain[1];

            return x;
        }

        private double[] clipOutputByRange(double[] output)
        {
            if (m_range == null)
                return output;

            // The constructor already enforces this length, so for arrays sized by OutputCount
            // this check always passes.
            if (m_range.Length != 2 * output.Length)
                return output;

            for (int j = 0; j < output.Length; j++)
            {
                if (output[j] < m_range[2 * j])
                    output[j] = m_range[2 * j];

                if (output[j] > m_range[2 * j + 1])
                    output[j] = m_range[2 * j + 1];
            }

            return output;
        }
    }
}
