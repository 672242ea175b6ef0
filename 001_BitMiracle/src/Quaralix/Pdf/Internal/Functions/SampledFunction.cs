/*
 * Evaluates a PDF Type 0 sampled function. The constructor checks Domain and Range, then reads
 * Size, BitsPerSample, Encode and Decode from the dictionary and unpacks the sample stream into
 * values scaled to [0, 1]. Calculate keeps the last input and output as a cache. For new input,
 * calculateImpl maps each input through Encode to sample coordinates, finds the lower corner of
 * the enclosing cell and the offsets of its 2^m corners, and interpolates each output over those
 * corners before decoding and clipping it to Range. Every structural fault is recorded in the
 * problems object and then raised as a PdfException.
 */
using System;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.Pdf.Internal.Functions
{
    /// <summary>
    /// Implementation of function with sampled values (Type 0).
    /// </summary>
    internal class SampledFunction : Function
    {
        /// <summary>
        /// Every PdfException thrown while parsing carries this general text; the specific cause is
        /// added to m_problems just before the throw.
        /// </summary>
        private const string UnexpectedStructureMessage =
            "Unexpected PDF structure. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us a file for review.";

        /// <summary>
        /// Pairs of input values that constitute the domains over which the parameters
        /// are defined. There must be m such pairs, where m is the number of input
        /// values accepted by the function.
        /// </summary>
        private double[] m_domain;

        /// <summary>
        /// Pairs of numbers that constitute the ranges of the n output values.
        /// </summary>
        private double[] m_range;

        /// <summary>
        /// Number of samples in each input dimension.
        /// </summary>
        private int[] m_sampleSize;

        /// <summary>
        /// Array of offsets to transform coordinates.
        /// </summary>
        private int[] m_offsets;

        /// <summary>
        /// Number of bits used to represent each sample.
        /// </summary>
        private int m_bitsPerSample;

        /// <summary>
        /// Linear mapping of input values into the domain of the function’s sample table.
        /// </summary>
        private double[] m_encode;

        /// <summary>
        /// Linear mapping of input values into the range of the function’s output values.
        /// </summary>
        private double[] m_decode;

        /// <summary>
        /// Collection of samples.
        /// </summary>
        private double[] m_samples;

        /// <summary>
        /// Multipliers to map input to sample indices.
        /// </summary>
        private double[] m_inputMultiplier;

        /// <summary>
        /// Last calculated input value.
        /// </summary>
        private double[] m_lastInput;

        /// <summary>
        /// Result of last function calculation.
        /// </summary>
        private double[] m_lastOutput;

        /// <summary>
        /// Object for registering problems with the document.
        /// </summary>
        private DocumentProblems m_problems;

        /// <summary>
        /// Initializes a new instance of the <see cref="SampledFunction"/> class.
        /// </summary>
        /// <param name="domain">An array of domain values.</param>
        /// <param name="range">An array of range values.</param>
        /// <param name="provider">An object which can be used to dereferencing indirect objects.</param>
        /// <param name="dict">A dictionary corresponding to the function.</param>
        /// <param name="stream">A <see cref="VirtualStream"/> to read samples from.</param>
        /// <param name="problems">An object for registering problems with <see cref="PdfDocument"/>.</param>
        public SampledFunction(
            double[] domain,
            double[] range,
            ICore provider,
            PdfDictionaryImpl dict,
            VirtualStream stream,
            DocumentProblems problems)
        {
            if (domain == null)
                throw new ArgumentNullException(nameof(domain), " cannot be a null reference (Nothing in Visual Basic).");

            if (domain.Length % 2 != 0)
            {
                throw new ArgumentException(
                    "Domain array should have even number of values", nameof(domain));
            }

            // Each domain pair must be ordered, so [0, 1, 2, 1] is rejected on its second pair;
            // range pairs get no such check.
            for (int i = 0; i < domain.Length; i += 2)
            {
                if (domain[i] > domain[i + 1])
                {
                    throw new ArgumentException(
                        "domain[2 * j] must be less than or equal to domain[2 * j + 1]");
                }
            }

            m_domain = domain;

            if (range == null)
                throw new ArgumentNullException(nameof(range), " cannot be a null reference (Nothing in Visual Basic).");

            if (range.Length % 2 != 0)
            {
                throw new ArgumentException(
                    "Range array should have even number of values", nameof(range));
            }

            m_range = range;

            m_problems = problems;

            // The order matters: parseSize needs InputCount from m_domain, parseEncode's default
            // uses m_sampleSize, and parseSamples needs both the sizes and m_bitsPerSample.
            parseSize(provider, dict);
            parseBitsPerSample(provider, dict);
            parseEncode(provider, dict);
            parseDecode(provider, dict);
            parseSamples(stream);
        }

        public override int OutputCount
        {
            get
            {
                // For example, a Range of six values gives three outputs.
                return m_range.Length / 2;
            }
        }

        private int InputCount
        {
            get
            {
                return m_domain.Length / 2;
            }
        }

        public override double[] Calculate(params double[] input)
        {
            // The same m_lastOutput array is returned on every call and overwritten by later
            // calculations, so a caller that keeps a result must copy it.
            bool hasSameInput = Utils.AreEqual(m_lastInput, input);
            if (hasSameInput)
                return m_lastOutput;

            // The input is cloned so that a caller who later changes its own array cannot make a
            // different input match the cache.
            m_lastInput = (double[])input.Clone();

            calculateImpl(input);
            return m_lastOutput;
        }

        private void parseSize(ICore provider, PdfDictionaryImpl dict)
        {
            PdfArrayImpl sizeArr = provider.GetArray(dict["Size"]);
            // Size needs exactly one entry per input dimension.
            if (sizeArr == null || sizeArr.Count != InputCount)
            {
                m_problems.Add(dict, "Size array is invalid or missing");
                throw new PdfException(UnexpectedStructureMessage);
            }

            m_sampleSize = new int[sizeArr.Count];
            for (int i = 0; i < m_sampleSize.Length; i++)
            {
                PdfNumberImpl number = provider.GetNumber(sizeArr[i]);
                if (number == null)
                {
                    m_problems.Add(sizeArr, "Size array contains something other than numbers");
                    throw new PdfException(UnexpectedStructureMessage);
                }

                // The number is truncated to an integer, and zero or negative sizes are rejected
                // because each dimension needs at least one sample.
                m_sampleSize[i] = (int)number.IntValue;
                if (m_sampleSize[i] <= 0)
                {
                    m_problems.Add(sizeArr, "Size array must contain positive numbers only");
                    throw new PdfException(UnexpectedStructureMessage);
                }
            }
        }

        private void parseBitsPerSample(ICore provider, PdfDictionaryImpl dict)
        {
            PdfNumberImpl bitsperSampleNum = provider.GetNumber(dict["BitsPerSample"]);
            if (bitsperSampleNum == null)
            {
                m_problems.Add(dict, "Missing required entry: BitsPerSample");
                throw new PdfException(UnexpectedStructureMessage);
            }

            m_bitsPerSample = (int)bitsperSampleNum.IntValue;

            // These are the only sample widths accepted; any other value is reported and rejected.
            int[] values = { 1, 2, 4, 8, 12, 16, 24, 32 };
            int index = Array.IndexOf(values, m_bitsPerSample);
            if (index == -1)
            {
                m_problems.Add(dict, "Unsupported number of bits per sample: " + m_bitsPerSample);
                throw new PdfException(UnexpectedStructureMessage);
            }
        }

        private void parseEncode(ICore provider, PdfDictionaryImpl dict)
        {
            m_encode = new double[m_domain.Length];

            PdfArrayImpl encArr = provider.GetArray(dict["Encode"]);
            if (encArr == null)
            {
                // Without Encode, each input maps to the full sample index range [0, Size-1], so
                // Size 5 gives [0, 4].
                for (int i = 0; i < m_encode.Length; i = i + 2)
                {
                    m_encode[i] = 0;
                    m_encode[i + 1] = m_sampleSize[i / 2] - 1;
                }

                return;
            }

            // Encode must hold one pair per input, which is the same count as Domain.
            if (encArr.Count != m_encode.Length)
            {
                m_problems.Add(dict, "Encode array has invalid number of items");
                throw new PdfException(UnexpectedStructureMessage);
            }

            for (int i = 0; i < m_encode.Length; i++)
            {
                PdfNumberImpl number = provider.GetNumber(encArr[i]);
                if (number == null)
                {
                    m_problems.Add(encArr, "Encode array contains something other than numbers");
                    throw new PdfException(UnexpectedStructureMessage);
                }

                m_encode[i] = number.RealValue;
            }
        }

        private void parseDecode(ICore provider, PdfDictionaryImpl dict)
        {
            m_decode = new double[m_range.Length];

            PdfArrayImpl decArr = provider.GetArray(dict["Decode"]);
            if (decArr == null)
            {
                // Without Decode, samples are decoded straight into Range.
                Array.Copy(m_range, m_decode, m_decode.Length);
                return;
            }

            if (decArr.Count != m_decode.Length)
            {
                m_problems.Add(dict, "Decode array has invalid number of items");
                throw new PdfException(UnexpectedStructureMessage);
            }

            for (int i = 0; i < m_decode.Length; i++)
            {
                PdfNumberImpl number = provider.GetNumber(decArr[i]);
                if (number == null)
                {
                    m_problems.Add(decArr, "Decode array contains something other than numbers");
                    throw new PdfException(UnexpectedStructureMessage);
                }

                m_decode[i] = number.RealValue;
            }
        }

        private void parseSamples(VirtualStream stream)
        {
            // The total is the output count times the product of all sizes, so 3 outputs with Size
            // [2, 4] need 24 samples. Checking after each multiplication keeps the long product
            // small enough for the next step.
            long totalSampleCount = m_range.Length / 2;
            for (int i = 0; i < InputCount; i++)
            {
                totalSampleCount *= m_sampleSize[i];
                if (totalSampleCount > int.MaxValue)
                {
                    m_problems.Add("Size array describes too many samples");
                    throw new PdfException(UnexpectedStructureMessage);
                }
            }

            int sampleCount = (int)totalSampleCount;
            m_samples = new double[sampleCount];
            // This factor scales raw samples into [0, 1]; with 8 bits it is 1/255, so a raw value
            // of 255 becomes 1.0.
            double maxSampleValueFactor = 1.0 / (Math.Pow(2, m_bitsPerSample) - 1.0);

            // Samples are read one after another from the stream buffer, each BitsPerSample bits
            // wide, until the computed count is reached.
            var bits = new InputBitBuffer(stream.GetBuffer());
            for (int i = 0; i < sampleCount; i++)
            {
                m_samples[i] = bits.Read(m_bitsPerSample) * maxSampleValueFactor;
            }
        }

        private void calculateImpl(double[] input)
        {
            // Both tables are built on the first evaluation and reused by later ones.
            prepareInputMultipliers();
            prepareOffsets();

            // e receives the lower corner of the enclosing cell in each dimension; efrac0 and
            // efrac1 receive the weights of the lower and upper neighbours.
            int[] e = new int[InputCount];
            double[] efrac0 = new double[InputCount];
            double[] efrac1 = new double[InputCount];
            mapInput(input, e, efrac0, efrac1);

            if (m_lastOutput == null)
                m_lastOutput = new double[OutputCount];

            int index0 = computeFirstSampleIndex(e);
            interpolate(index0, efrac0, efrac1);
        }

        private void interpolate(int index0, double[] efrac0, double[] efrac1)
        {
            // One slot is allocated for each of the 2^m corners of the cell around the input
            // point.
            var test = new double[1 << InputCount];

            // Interpolate n components at once.
            for (int i = 0; i < OutputCount; i++)
            {
                int itest;

                // Do the initial copy for this component.
                for (itest = 0; itest < test.Length; itest++)
                {
                    // Samples are interleaved by output, so component i of a sample point sits i
                    // places after that point's first component.
                    test[itest] = m_samples[index0 + m_offsets[itest] + i];
                }

                // Each pass over a dimension blends pairs (k, k+1) that differ only in that
                // dimension and packs the results into the lower half. After m passes, test[0]
                // holds the interpolated value.
                int u = test.Length;

                // Interpolate over each input dimension in turn.
                for (int j = 0; j < InputCount; j++)
                {
                    // Do the linear interpolation.
                    for (int k = 0; k < u; k += 2)
                    {
                        double temp1 = efrac0[j] * test[k] + efrac1[j] * test[k + 1];
                        test[k >> 1] = temp1;
                    }

                    u >>= 1;
                }

                // Decode the result.
                double dMin = m_decode[2 * i];
                double dMax = m_decode[2 * i + 1];
                // The interpolated value in [0, 1] is mapped into the Decode pair, so 0.5 with
                // Decode [0, 10] gives 5.
                m_lastOutput[i] = test[0] * (dMax - dMin) + dMin;

                // Clip to the range.
                double rMin = m_range[2 * i];
                double rMax = m_range[2 * i + 1];
                // Results outside the Range pair are clipped to its nearer end.
                if (m_lastOutput[i] < rMin)
                {
                    m_lastOutput[i] = rMin;
                }
                else if (m_lastOutput[i] > rMax)
                {
                    m_lastOutput[i] = rMax;
                }
            }
        }

        private int computeFirstSampleIndex(int[] e)
        {
            // The index is built in Horner form with dimension 0 varying fastest. For example,
            // Size [4, 3] with 2 outputs and e = [1, 2] gives expr = (0 + 2) * 4 = 8, then (8 + 1)
            // * 2 = 18.
            int expr = 0;
            for (int j = InputCount - 1; j >= 1; j--)
            {
                expr = (expr + e[j]) * m_sampleSize[j - 1];
            }
            
            return (expr + e[0]) * OutputCount;
        }

        private void mapInput(double[] input, int[] e, double[] efrac0, double[] efrac1)
        {
            for (int j = 0; j < InputCount; j++)
            {
                int k = j * 2;

                // Map the input value as specified by the Encode parameter.
                double x = ((input[j] - m_domain[k]) * m_inputMultiplier[j]) + m_encode[k];
                // NaN and negative values clamp to the first sample, and values past the end clamp
                // to the last one.
                if (x < 0.0 || Double.IsNaN(x))
                {
                    x = 0.0;
                }
                else if (x > m_sampleSize[j] - 1)
                {
                    x = m_sampleSize[j] - 1;
                }

                // This is the demultiplied input value, correct for all samples.
                e[j] = (int)x;
                // At the top edge, x = 4 with Size 5 would put the upper neighbour outside the
                // table. e drops to 3 and efrac1 becomes 1, so the result is still the last
                // sample. With Size 1, e stays 0 and the offsets ignore that dimension.
                if (e[j] == m_sampleSize[j] - 1 && m_sampleSize[j] > 1)
                {
                    // This forces the whole residual to occur at the top end
                    // of the unit cube.
                    e[j] = m_sampleSize[j] - 2;
                }

                // This is {x} in the Sharma thesis.
                efrac1[j] = x - e[j];
                // For x = 1.2, e is 1, efrac1 is 0.2 and efrac0 is 0.8.
                efrac0[j] = 1 - efrac1[j];
            }
        }

        private void prepareInputMultipliers()
        {
            if (m_inputMultiplier != null)
                return;

            m_inputMultiplier = new double[InputCount];
            for (int i = 0; i < m_inputMultiplier.Length; i++)
            {
                int k = i * 2 + 1;
                int j = i * 2;
                // The multiplier is (Emax - Emin) / (Dmax - Dmin), which maps the width of the
                // Domain pair onto the width of the Encode pair.
                double temp = m_encode[k] - m_encode[j];

                double temp1 = 1;
                if (k < m_domain.Length)
                    temp1 = m_domain[k] - m_domain[j];

                m_inputMultiplier[i] = temp / temp1;
            }
        }

        private void prepareOffsets()
        {
            if (m_offsets != null)
                return;

            // Each corner index i gets an offset from index0. Bit j of i selects the upper
            // neighbour in dimension j, matching the pairing order in interpolate.
            m_offsets = new int[1 << InputCount];
            for (int i = 0; i < m_offsets.Length; i++)
            {
                int offset = 0;
                int dimOffset;
                int k = i;
                for (int j = InputCount - 1; j >= 1; j--)
                {
                    // A dimension with a single sample has no upper neighbour, so its bit adds
                    // nothing and the corners reuse the lower sample.
                    if (m_sampleSize[j] == 1)
                    {
                        dimOffset = 0;
                    }
                    else
                    {
                        dimOffset = ((k >> (InputCount - 1)) & 1);
                    }

                    offset = (offset + dimOffset) * m_sampleSize[j - 1];
                    k <<= 1;
                }

                if (m_sampleSize[0] == 1)
                {
                    dimOffset = 0;
                }
                else
                {
                    dimOffset = ((k >> (InputCount - 1)) & 1);
                }

                // For example, with Size [4, 3] and 2 outputs, corners 1, 2 and 3 get offsets 2, 8
                // and 10.
                m_offsets[i] = (offset + dimOffset) * OutputCount;
            }
        }
    }
}
