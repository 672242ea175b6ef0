/*
 * Evaluates a PDF sampled function, whose stream holds a grid of sample values, from a document
 * dictionary. The constructor checks the stream and Range entries. It then parses Size,
 * BitsPerSample, Encode and Decode, and reads the whole sample table into normalized doubles. Each
 * evaluation maps every input through Domain and Encode to a clamped grid position and finds the
 * first corner sample of the enclosing cell. It then interpolates the 2^n cell corners
 * multilinearly for each output and scales the result through Decode. Input multipliers and corner
 * offsets are built on the first evaluation and kept in fields for later calls.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.Pdf.Internal.Functions
{
    internal class SampledFunctionImpl : FunctionImpl
    {
        private static readonly LogWrapper Log = new LogWrapper("SampledFunctionImpl");

        private const string UnexpectedStructureMessage = "Unexpected PDF structure. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us a file for review.";
        
        private PdfStreamImpl m_stream;
        private int[] m_sampleSize;
        /// <summary>
        /// Offsets from a cell's first sample to each of its 2^InputCount corners. Bit j of the
        /// array index selects the upper neighbour in dimension j. Built lazily by prepareOffsets.
        /// </summary>
        private int[] m_offsets;
        private int m_bitsPerSample;
        private double[] m_encode;
        private double[] m_decode;
        /// <summary>
        /// Whole sample table, each value normalized to [0,1], with outputs interleaved: output r
        /// of grid point p sits at p * OutputCount + r.
        /// </summary>
        private double[] m_samples;
        /// <summary>
        /// Per-input slope, Encode span divided by Domain span, built lazily by
        /// prepareInputMultipliers.
        /// </summary>
        private double[] m_inputMultiplier;
        
        public SampledFunctionImpl(PdfDictionaryImpl dict, ICore provider)
            : base(dict, provider)
        {
            // The sample data is read from the stream body, so a plain dictionary is rejected.
            if (!dict.IsStream)
            {
                Log.Warn(dict, "Is not a dictionary stream object");
                throw new UnexpectedStructureException(UnexpectedStructureMessage);
            }

            // Range is required because OutputCount and the default Decode both derive from it.
            if (Range == null)
            {
                Log.Warn(dict, "Missing required key {0}.", "Range");
                throw new UnexpectedStructureException(UnexpectedStructureMessage);
            }
            
            m_stream = (PdfStreamImpl)dict;
            
            // Order matters: the default Encode is computed from the parsed sizes, and
            // parseSamples needs both the sizes and the bits per sample.
            parseSize(provider, dict);
            parseBitsPerSample(provider, dict);
            parseEncode(provider, dict);
            parseDecode(provider, dict);
            parseSamples(provider);
        }

        public override int OutputCount
        {
            // Range holds one min/max pair per output.
            get { return Range.Length / 2; }
        }

        public override PdfObjectImpl GetFunctionObject()
        {
            return m_stream;
        }

        protected override PdfFunction createPublicFunction()
        {
            // Sampled functions are only read from documents; they have no public wrapper.
            throw new NotSupportedException();
        }

        protected override double[] calculateImpl(double[] input)
        {
            // Both calls build their tables only on the first evaluation and return at once
            // afterwards.
            prepareInputMultipliers();
            prepareOffsets();

            int[] e = new int[InputCount];
            double[] efrac0 = new double[InputCount];
            double[] efrac1 = new double[InputCount];

            mapInput(input, e, efrac0, efrac1);

            double[] result = new double[OutputCount];
            int index0 = computeFirstSampleIndex(e);
            interpolate(result, index0, efrac0, efrac1);

            return result;
        }

        private void interpolate(double[] result, int index0, double[] efrac0, double[] efrac1)
        {
            double[] f = new double[1 << InputCount];

            for (int r = 0; r < OutputCount; r++)
            {
                // Loads the corners for output r. The offsets already include OutputCount scaling,
                // so adding r picks the r-th interleaved component.
                for (int i = 0; i < f.Length; i++)
                    f[i] = m_samples[index0 + m_offsets[i] + r];

                // Each pass blends pairs that differ in the lowest index bit, which at pass n is
                // dimension n, and halves c. With two inputs, pass 0 blends (f0,f1) and (f2,f3)
                // along input 0 into f0 and f1, then pass 1 blends those along input 1 into f0.
                for (int n = 0, c = f.Length; n < InputCount; n++, c >>= 1)
                {
                    for (int i = 0; i < c; i += 2)
                    {
                        double u = efrac0[n] * f[i] + efrac1[n] * f[i + 1];
                        f[i >> 1] = u;
                    }
                }

                double d0 = m_decode[2 * r];
                double d1 = m_decode[2 * r + 1];

                // f[0] is still in [0,1], so this maps it linearly onto the Decode pair; for
                // example 0.5 with Decode [0,10] gives 5.
                result[r] = ((f[0] * (d1 - d0)) + d0);
            }
        }

        private void parseSize(ICore provider, PdfDictionaryImpl dict)
        {
            PdfArrayImpl a = provider.GetArray(dict["Size"]);
            // Exactly one Size entry is required per input.
            if (a == null || a.Count != InputCount)
            {
                Log.Warn(dict, "Size array is invalid or missing");
                throw new UnexpectedStructureException(UnexpectedStructureMessage);
            }

            m_sampleSize = new int[a.Count];
            for (int i = 0; i < m_sampleSize.Length; i++)
            {
                PdfNumberImpl num = provider.GetNumber(a[i]);
                if (num == null)
                {
                    Log.Warn(a, "Size array contains something other than numbers");
                    throw new UnexpectedStructureException(UnexpectedStructureMessage);
                }

                // Non-positive sizes are rejected because mapInput clamps positions to Size-1 and
                // the table length is the product of the sizes.
                m_sampleSize[i] = (int)num.IntValue;
                if (m_sampleSize[i] <= 0)
                {
                    Log.Warn(a, "Size array must contain positive numbers only");
                    throw new UnexpectedStructureException(UnexpectedStructureMessage);
                }
            }
        }

        private void parseBitsPerSample(ICore provider, PdfDictionaryImpl dict)
        {
            PdfNumberImpl n = provider.GetNumber(dict["BitsPerSample"]);
            if (null == n)
            {
                Log.Warn(dict, "Missing required /BitsPerSample entry");
                throw new UnexpectedStructureException(UnexpectedStructureMessage);
            }

            m_bitsPerSample = (int)n.IntValue;

            // Any other sample width is rejected.
            int[] availableBps = new int[] { 1, 2, 4, 8, 12, 16, 24, 32 };

            int index = Array.IndexOf(availableBps, m_bitsPerSample);

            if (index == -1)
            {
                Log.Warn(dict, "Unsupported number of bits per sample: {0}", m_bitsPerSample);
                throw new UnexpectedStructureException(UnexpectedStructureMessage);
            }
        }

        private void parseEncode(ICore provider, PdfDictionaryImpl dict)
        {
            m_encode = new double[Domain.Length];
            PdfArrayImpl a = provider.GetArray(dict["Encode"]);
            if (a == null)
            {
                // default encode
                for (int i = 0, si = 0; i < m_encode.Length; ++si)
                {
                    m_encode[i++] = 0;
                    m_encode[i++] = m_sampleSize[si] - 1;
                }
            }
            else
            {
                // Two entries are required per Domain pair.
                if (a.Count != m_encode.Length)
                {
                    Log.Warn(dict, "Encode array has invalid number of items");
                    throw new UnexpectedStructureException(UnexpectedStructureMessage);
                }

                for (int i = 0; i < m_encode.Length; ++i)
                {
                    PdfNumberImpl n = provider.GetNumber(a[i]);
                    if (null == n)
                    {
                        Log.Warn(a, "Encode array contains something other than numbers");
                        throw new UnexpectedStructureException(UnexpectedStructureMessage);
                    }

                    m_encode[i] = n.RealValue;
                }
            }
        }

        private void parseDecode(ICore provider, PdfDictionaryImpl dict)
        {
            m_decode = new double[Range.Length];
            PdfArrayImpl a = provider.GetArray(dict["Decode"]);
            if (a == null)
            {
                // Without Decode, samples map onto the Range values.
                Array.Copy(Range, m_decode, m_decode.Length);
            }
            else
            {
                if (a.Count != m_decode.Length)
                {
                    Log.Warn(dict, "Decode array has invalid number of items");
                    throw new UnexpectedStructureException(UnexpectedStructureMessage);
                }

                for (int i = 0; i < m_decode.Length; ++i)
                {
                    PdfNumberImpl n = provider.GetNumber(a[i]);
                    if (null == n)
                    {
                        Log.Warn(a, "Decode array contains something other than numbers");
                        throw new UnexpectedStructureException(UnexpectedStructureMessage);
                    }

                    m_decode[i] = n.RealValue;
                }
            }
        }

        private void parseSamples(ICore provider)
        {
            System.IO.Stream stream = m_stream.GetDecodedStream(provider);

            // total is OutputCount times the product of the sizes, checked after each multiply.
            // Both factors fit in an int, so the long product cannot overflow before the check.
            // Size [4,3] with 3 outputs gives 36 samples.
            long total = Range.Length / 2;
            for (int i = 0; i < InputCount; ++i)
            {
                total *= m_sampleSize[i];
                if (total > int.MaxValue)
                {
                    Log.Warn(m_stream, "Sample table described by Size array is too large");
                    throw new UnexpectedStructureException(UnexpectedStructureMessage);
                }
            }

            int count = (int)total;
            m_samples = new double[count];

            // Dividing by the largest code normalizes samples to [0,1]; with 8 bits, 255 becomes
            // 1.0 and 128 about 0.502.
            double scale = 1.0 / (Math.Pow(2.0, m_bitsPerSample) - 1);

            // Samples are consecutive bit fields of the decoded stream bytes.
            InputBitBuffer buffer = new InputBitBuffer(StreamUtils.ToArray(stream));
            for (int i = 0; i < count; ++i)
            {
                m_samples[i] = buffer.Read(m_bitsPerSample) * scale;
            }
        }

        private int computeFirstSampleIndex(int[] e)
        {
            // Horner-style layout in which input 0 varies fastest. For Size [4,3], e = [2,1] and 3
            // outputs: cumSize = 1 * 4 = 4, and the result is (4 + 2) * 3 = 18.
            int cumSize = 0;
            for (int i = InputCount - 1; i >= 1; i -= 1)
            {
                cumSize = (cumSize + e[i]) * m_sampleSize[i - 1];
            }

            return (cumSize + e[0]) * OutputCount;
        }

        private void mapInput(double[] input, int[] e, double[] efrac0, double[] efrac1)
        {
            for (int i = 0; i < InputCount; i++)
            {
                int i2 = i * 2;
                // Grid position along input i; with Domain [0,1] and Encode [0,255], input 0.5
                // gives 127.5.
                double clippedInput = ((input[i] - Domain[i2]) * m_inputMultiplier[i] + m_encode[i2]);

                // A NaN position is treated as the first sample; positions outside the grid are
                // clamped to its ends.
                if (clippedInput < 0 || Double.IsNaN(clippedInput))
                    clippedInput = 0;
                else if (clippedInput > m_sampleSize[i] - 1)
                    clippedInput = m_sampleSize[i] - 1;
                // Truncation acts as floor here because the position is non-negative.
                e[i] = (int)clippedInput;

                // At the upper edge, the lower corner steps back one cell so e+1 stays inside the
                // table, and the fraction becomes 1 so the last sample still wins. Size 5 at
                // position 4.0 gives e = 3 and efrac1 = 1. A dimension of size 1 keeps e = 0 with
                // fraction 0.
                if (e[i] == m_sampleSize[i] - 1 && m_sampleSize[i] > 1)
                    e[i] = m_sampleSize[i] - 2;

                // efrac1 weights the upper neighbour and efrac0 the lower one.
                efrac1[i] = clippedInput - e[i];
                efrac0[i] = 1.0 - efrac1[i];
            }
        }

        private void prepareInputMultipliers()
        {
            if (m_inputMultiplier != null)
                return;

            m_inputMultiplier = new double[InputCount];
            for (int j = 0; j < m_inputMultiplier.Length; j++)
            {
                int i21 = j * 2 + 1;
                int i2 = j * 2;

                double encDelta = m_encode[i21] - m_encode[i2];

                double domainDelta = 1.0;
                if (i21 < Domain.Length)
                    domainDelta = Domain[i21] - Domain[i2];

                m_inputMultiplier[j] = encDelta / domainDelta;
            }
        }

        private void prepareOffsets()
        {
            if (m_offsets != null)
                return;

            // One entry per cell corner, 2^InputCount in all.
            m_offsets = new int[1 << InputCount];
            for (int offset = 0; offset < m_offsets.Length; offset++)
            {
                int sampleOffset = 0;
                int eLow;
                int mask = offset;
                // mask shifts left each step, so bit (InputCount-1) of the shifted mask is bit j
                // of offset. Bit j therefore picks the upper neighbour in dimension j, using the
                // same layout as computeFirstSampleIndex.
                for (int j = InputCount - 1; j >= 1; --j, mask <<= 1)
                {
                    // A dimension with one sample has no upper neighbour, so both corners use the
                    // same sample; mapInput gives that corner zero weight anyway.
                    if (m_sampleSize[j] == 1)
                        eLow = 0;
                    else
                        eLow = mask >> (InputCount - 1) & 1;

                    sampleOffset = (sampleOffset + eLow) * m_sampleSize[j - 1];
                }

                if (m_sampleSize[0] == 1)
                    eLow = 0;
                else
                    eLow = mask >> (InputCount - 1) & 1;

                // Scaled by OutputCount like the first index; Size [4,3] with one output gives
                // offsets [0,1,4,5].
                m_offsets[offset] = (sampleOffset + eLow) * OutputCount;
            }
        }
    }
}
