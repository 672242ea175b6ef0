/*
 * Evaluates a one-input exponential function, output[i] = C0[i] + x^N · (C1[i] − C0[i]). It can be
 * built from explicit values, in which case a new function dictionary is written and registered
 * with the provider, or parsed from an existing dictionary. Both constructors replace a missing C0
 * or C1 with a default and then validate through init. The base class Calculate clamps the input
 * to Domain before calling calculateImpl, then clamps the result to Range.
 */
using System;
using System.Globalization;

using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Pdf.PublicToInternal;

namespace BitMiracle.Quaralix.Pdf.Internal.Functions
{
    internal class ExponentialFunctionImpl : FunctionImpl
    {
        private PdfDictionaryImpl m_dictionary;
        private double m_exponent;
        private double[] m_c0;
        private double[] m_c1;

        /// <summary>
        /// Order matters here: defaults are applied before init validates the arrays, and the
        /// dictionary is built last so that it holds the defaulted arrays. The base constructor has
        /// already validated domain and range by the time provider is checked.
        /// </summary>
        public ExponentialFunctionImpl(ICore provider, double exponent, double[] c0, double[] c1, double[] domain, double[] range)
            : base(domain, range)
        {
            if (provider == null)
                throw new ArgumentNullException("provider", " cannot be a null reference (Nothing in Visual Basic).");

            m_exponent = exponent;
            m_c0 = c0;
            m_c1 = c1;

            setDefaultValues();
            init();

            constructDictionary(provider);
        }

        /// <summary>
        /// The source dictionary itself becomes the function object. N is required, while C0 and C1
        /// are optional and come back null when absent, so setDefaultValues must run before init.
        /// </summary>
        public ExponentialFunctionImpl(PdfDictionaryImpl dict, ICore provider)
            : base(dict, provider)
        {
            m_dictionary = dict;
            
            m_exponent = dict.GetRequiredNumber("N", provider);

            m_c0 = parseArrayOfNumbers(dict, "C0", provider);
            m_c1 = parseArrayOfNumbers(dict, "C1", provider);
            
            setDefaultValues();
            init();
        }

        public double Exponent
        {
            get { return m_exponent; }
        }

        /// <summary>
        /// The output count follows C0; check guarantees that C1 has the same length.
        /// </summary>
        public override int OutputCount
        {
            get { return m_c0.Length; }
        }

        /// <summary>
        /// Each access wraps the stored array in a new read-only view, so callers can read the
        /// coefficients but cannot replace them.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<double> C0
        {
            get { return new System.Collections.ObjectModel.ReadOnlyCollection<double>(m_c0); }
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<double> C1
        {
            get { return new System.Collections.ObjectModel.ReadOnlyCollection<double>(m_c1); }
        }

        public override PdfObjectImpl GetFunctionObject()
        {
            return m_dictionary;
        }

        protected override PdfFunction createPublicFunction()
        {
            return new PdfExponentialFunction(this);
        }

        /// <summary>
        /// Only input[0] is read, because checkDomain allows exactly one input. At x equal to 0 or
        /// 1 the result is a copy of C0 or C1, and Pow is skipped. A copy is needed because the
        /// base class clamps and caches the returned array in place, which would otherwise change
        /// the stored coefficients. For example, C0={0}, C1={1}, N=2 and x=0.5 give 0 + 0.25·(1−0)
        /// = 0.25.
        /// </summary>
        protected override double[] calculateImpl(double[] input)
        {
            double x = input[0];
            double[] ret = new double[OutputCount];
            if (Utils.AreNumbersEqual(x, 0d))
            {
                Array.Copy(m_c0, ret, OutputCount);
                return ret;
            }
            else if (Utils.AreNumbersEqual(x, 1d))
            {
                Array.Copy(m_c1, ret, OutputCount);
                return ret;
            }

            for (int i = 0; i < ret.Length; i++)
                ret[i] = C0[i] + Math.Pow(x, m_exponent) * (C1[i] - C0[i]);
            
            return ret;
        }

        /// <summary>
        /// Both arrays must be non-null and non-empty and must have equal lengths, since each
        /// output pairs C0[i] with C1[i].
        /// </summary>
        private static void check(double[] c0, double[] c1)
        {
            if (c0 == null)
                throw new ArgumentNullException("c0", " cannot be a null reference (Nothing in Visual Basic).");

            if (c1 == null)
                throw new ArgumentNullException("c1", " cannot be a null reference (Nothing in Visual Basic).");

            if (c0.Length == 0)
                throw new ArgumentException("C0 array can't be empty", "c0");

            if (c1.Length == 0)
                throw new ArgumentException("C1 array can't be empty", "c1");

            if (c0.Length != c1.Length)
                throw new ArgumentException("C0 and C1 array must have the same length");
        }

        /// <summary>
        /// A null Range is allowed. Otherwise Range needs one min/max pair per output, so three
        /// outputs need six values.
        /// </summary>
        private static void checkRange(double[] range, int componentCount)
        {
            if (range == null)
                return;

            int expectedLength = 2 * componentCount;
            if (range.Length != expectedLength)
            {
                string s = string.Format(CultureInfo.InvariantCulture, "Range array must contain {0} values", expectedLength);
                throw new ArgumentException(s);
            }
        }

        /// <summary>
        /// Exactly one min/max pair is allowed, which restricts the function to a single input.
        /// </summary>
        private static void checkDomain(double[] domain)
        {
            if (domain.Length != 2)
                throw new ArgumentException("Domain array must contain 2 values", "domain");
        }

        /// <summary>
        /// C0 defaults to {0} and C1 to {1}, so with no coefficients given the function computes
        /// x^N.
        /// </summary>
        private void setDefaultValues()
        {
            if (m_c0 == null)
                m_c0 = new double[1];

            if (m_c1 == null)
                m_c1 = new double[] { 1 };
        }

        /// <summary>
        /// The arrays must already be non-null, which is why setDefaultValues runs first.
        /// </summary>
        private void init()
        {
            check(m_c0, m_c1);
            checkDomain(Domain);
            checkRange(Range, m_c0.Length);
        }

        /// <summary>
        /// FunctionType 2 marks the dictionary as exponential. Range is written only when it was
        /// supplied, and N is always stored as a real number.
        /// </summary>
        private void constructDictionary(ICore provider)
        {
            m_dictionary = new PdfDictionaryImpl();
            m_dictionary.AddNumber("FunctionType", 2);
            m_dictionary.Add("Domain", PdfArrayImpl.FromDoubles(Domain));

            if (Range != null)
                m_dictionary.Add("Range", PdfArrayImpl.FromDoubles(Range));

            m_dictionary.Add("C0", PdfArrayImpl.FromDoubles(m_c0));
            m_dictionary.Add("C1", PdfArrayImpl.FromDoubles(m_c1));
            m_dictionary.AddReal("N", m_exponent);
            provider.Register(m_dictionary);
        }
    }
}
