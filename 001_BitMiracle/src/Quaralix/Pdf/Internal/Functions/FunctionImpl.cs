/*
 * Base class for PDF function objects. It holds a validated Domain and an optional Range, creates
 * concrete functions from a dictionary according to its FunctionType, and runs a shared evaluation
 * pipeline. Calculate checks the input count, clamps inputs to Domain in the caller's own array,
 * and reuses the last result when the input is unchanged. Otherwise it calls the subclass's
 * calculateImpl and clamps that output to Range. The public wrapper object is created lazily
 * through a mapper that calls createPublicFunction.
 */
using System;

using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Pdf.PublicToInternal;

namespace BitMiracle.Quaralix.Pdf.Internal.Functions
{
    internal abstract class FunctionImpl
    {
        private static readonly LogWrapper Log = new LogWrapper("FunctionImpl");
        private PublicMapper<PdfFunction> m_publicMapper;

        /// <summary>
        /// These fields form a one-entry memo of the last call. On a repeat, callers receive the
        /// same output array instance that earlier callers got.
        /// </summary>
        private double[] m_lastInput;
        private double[] m_lastOutput;

        /// <summary>
        /// Domain is required and Range is optional. Invalid pairs raise ArgumentException here,
        /// whereas the parsing constructor raises PdfException.
        /// </summary>
        protected FunctionImpl(double[] domain, double[] range)
        {
            if (domain == null)
                throw new ArgumentNullException("domain", " cannot be a null reference (Nothing in Visual Basic).");

            string s = validateDomainOrRange(domain, "Domain");
            if (s != null)
                throw new ArgumentException(s);
            
            Domain = domain;

            if (range != null)
            {
                s = validateDomainOrRange(range, "Range");
                if (s != null)
                    throw new ArgumentException(s);

                Range = range;
            }
        }

        /// <summary>
        /// Domain is a required dictionary key and Range is optional. Both are checked with the
        /// same pair rules as the value-based constructor.
        /// </summary>
        protected FunctionImpl(PdfDictionaryImpl dict, ICore provider)
        {
            if (dict == null)
                throw new ArgumentNullException("dict", " cannot be a null reference (Nothing in Visual Basic).");

            if (provider == null)
                throw new ArgumentNullException("provider", " cannot be a null reference (Nothing in Visual Basic).");

            double[] domain = dict.GetRequiredArray("Domain", provider).ToDoubles(provider);

            string s = validateDomainOrRange(domain, "Domain");
            if (s != null)
                throw new PdfException(s);
            
            Domain = domain;

            double[] range = parseArrayOfNumbers(dict, "Range", provider);
            if (range != null)
            {
                s = validateDomainOrRange(range, "Range");
                if (s != null)
                    throw new PdfException(s);

                Range = range;
            }
        }

        public PdfFunction Public
        {
            get { return Mapper.Public; }
            set { Mapper.Public = value; }
        }

        public double[] Domain
        {
            get;
            private set;
        }

        public double[] Range
        {
            get;
            private set;
        }

        /// <summary>
        /// Each input has two Domain values, so a Domain of four numbers means two inputs.
        /// </summary>
        public int InputCount
        {
            get { return Domain.Length / 2; }
        }

        public abstract int OutputCount
        {
            get;
        }

        /// <summary>
        /// The mapper is created on first use, so createPublicFunction is not called before Public
        /// is accessed.
        /// </summary>
        private PublicMapper<PdfFunction> Mapper
        {
            get
            {
                if (m_publicMapper == null)
                    m_publicMapper = new PublicMapper<PdfFunction>(createPublicFunction);

                return m_publicMapper;
            }
        }

        /// <summary>
        /// Returns null for unsupported function types rather than throwing an exception.
        /// </summary>
        public static FunctionImpl Create(PdfDictionaryImpl dict, ICore provider)
        {
            if (dict == null)
                throw new ArgumentNullException("dict", " cannot be a null reference (Nothing in Visual Basic).");

            if (provider == null)
                throw new ArgumentNullException("provider", " cannot be a null reference (Nothing in Visual Basic).");

            return createFunction(dict, provider);
        }

        /// <summary>
        /// Clamping happens before the cache comparison. With Domain [0 1], an input of 1.5 becomes
        /// 1 and matches a cached input of 1. The input is cloned before it is stored so that later
        /// changes by the caller cannot alter the cache key. The output is clamped after it is
        /// stored, but because it is the same array, the cache also holds the clamped values.
        /// </summary>
        public double[] Calculate(params double[] input)
        {
            if (input.Length != InputCount)
            {
                throw new ArgumentException("Expected " + InputCount + " input parameters", "input");
            }

            clipInputByDomain(input);
            bool doReuse = Utils.AreEqual(m_lastInput, input);
            if (doReuse)
                return m_lastOutput;

            m_lastInput = (double[]) input.Clone();
            m_lastOutput = calculateImpl(input);
            clipOutputByRange(m_lastOutput);

            return m_lastOutput;
        }

        public abstract PdfObjectImpl GetFunctionObject();
        protected abstract PdfFunction createPublicFunction();
        protected abstract double[] calculateImpl(double[] input);

        /// <summary>
        /// Returns null when the key yields no array, which lets callers treat the entry as
        /// optional.
        /// </summary>
        protected static double[] parseArrayOfNumbers(PdfDictionaryImpl dict, string key, ICore provider)
        {
            PdfArrayImpl arr = provider.GetArray(dict[key]);
            if (arr == null)
                return null;

            return arr.ToDoubles(provider);
        }

        /// <summary>
        /// Maps x linearly from [xMin, xMax] onto [yMin, yMax]. For example, x=0.5 with
        /// [0,1]→[10,20] gives 15. An input interval narrower than 0.00001 returns yMin and avoids
        /// dividing by nearly zero.
        /// </summary>
        protected static double interpolate(double x, double xMin, double xMax, double yMin, double yMax)
        {
            if (Utils.AreNumbersEqual(xMax - xMin, 0d, 0.00001d))
                return yMin;

            return yMin + (((x - xMin) * (yMax - yMin)) / (xMax - xMin));
        }

        /// <summary>
        /// Only types 0, 2, 3 and 4 are built. Any other value is logged and yields null, and the
        /// cast to int truncates a fractional type number.
        /// </summary>
        private static FunctionImpl createFunction(PdfDictionaryImpl dict, ICore provider)
        {
            int functionType = (int)dict.GetRequiredNumber("FunctionType", provider);
            switch (functionType)
            {
                case 0: return new SampledFunctionImpl(dict, provider);
                case 2: return new ExponentialFunctionImpl(dict, provider);
                case 3: return new StitchingFunctionImpl(dict, provider);
                case 4: return new PostScriptFunctionImpl(dict, provider);
            }

            Log.Warn(dict, "Unsupported function type.");
            return null;
        }

        /// <summary>
        /// Returns an error message, or null when the array is valid. Each pair must be ordered low
        /// then high, and equal bounds are accepted. For example, [0 1 2 1] fails at its second
        /// pair.
        /// </summary>
        private static string validateDomainOrRange(double[] domainOrRange, string name)
        {
            if (domainOrRange.Length % 2 != 0)
                return name + " array should have even number of values";

            for (int i = 0; i < domainOrRange.Length; i += 2)
            {
                if (domainOrRange[i] > domainOrRange[i + 1])
                    return name + "[2 * j] must be less than or equal to " + name + "[2 * j + 1]";
            }

            return null;
        }

        /// <summary>
        /// Element 2i of Domain is the lower bound for input i, and element 2i+1 is the upper
        /// bound.
        /// </summary>
        private void clipInputByDomain(double[] input)
        {
            for (int i = 0; i < input.Length; i++)
            {
                if (input[i] < Domain[2 * i])
                    input[i] = Domain[2 * i];

                if (input[i] > Domain[2 * i + 1])
                    input[i] = Domain[2 * i + 1];
            }
        }

        /// <summary>
        /// Clamping is skipped entirely when there is no Range or when its length does not match
        /// two values per output.
        /// </summary>
        private void clipOutputByRange(double[] output)
        {
            if (Range == null)
                return;

            if (Range.Length != 2 * output.Length)
                return;

            for (int i = 0; i < output.Length; i++)
            {
                if (output[i] < Range[2 * i])
                    output[i] = Range[2 * i];

                if (output[i] > Range[2 * i + 1])
                    output[i] = Range[2 * i + 1];
            }
        }
    }
}
