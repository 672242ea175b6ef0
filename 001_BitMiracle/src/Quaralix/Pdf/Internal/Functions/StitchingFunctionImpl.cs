using System;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Functions
{
    /// <summary>
    /// A stitching function (type 3): one input, split by /Bounds into the subdomains of
    /// /Functions; each subdomain is mapped through /Encode onto its function's input.
    /// </summary>
    internal partial class StitchingFunctionImpl : FunctionImpl
    {
        private readonly PdfDictionaryImpl m_dictionary;
        private readonly FunctionImpl[] m_functions;
        private readonly double[] m_bounds;
        private readonly double[] m_encode;

        public StitchingFunctionImpl(PdfDictionaryImpl dict, ICore provider)
            : base(dict, provider)
        {
            if (InputCount != 1)
                throw new PdfException("Stitching function must have one input.");

            m_dictionary = dict;
            PdfArrayImpl functions = dict.GetRequiredArray("Functions", provider);
            m_functions = new FunctionImpl[functions.Count];
            for (int i = 0; i < m_functions.Length; i++)
            {
                PdfDictionaryImpl functionDict = provider.GetDictionary(functions[i]);
                m_functions[i] = functionDict != null ? Create(functionDict, provider) : null;
                if (m_functions[i] == null)
                    throw new PdfException("Stitching function has a wrong subfunction.");
            }

            m_bounds = dict.GetRequiredArray("Bounds", provider).ToDoubles(provider);
            m_encode = dict.GetRequiredArray("Encode", provider).ToDoubles(provider);
            if (m_functions.Length == 0 || m_bounds.Length != m_functions.Length - 1 || m_encode.Length != m_functions.Length * 2)
                throw new PdfException("Stitching function has wrong Bounds or Encode.");
        }

        public override int OutputCount
        {
            get { return Range != null ? Range.Length / 2 : m_functions[0].OutputCount; }
        }

        public override PdfObjectImpl GetFunctionObject()
        {
            return m_dictionary;
        }

        protected override PdfFunction createPublicFunction()
        {
            // Stitching functions are only read from documents; they have no public wrapper.
            throw new NotSupportedException();
        }

        protected override double[] calculateImpl(double[] input)
        {
            double x = input[0];
            int k = 0;
            while (k < m_bounds.Length && x >= m_bounds[k])
                k++;

            double low = k == 0 ? Domain[0] : m_bounds[k - 1];
            double high = k == m_bounds.Length ? Domain[1] : m_bounds[k];
            double encoded = interpolate(x, low, high, m_encode[2 * k], m_encode[2 * k + 1]);

            // The subfunction's result is copied: Calculate returns its cached array, which the
            // range clipping of this function would otherwise change.
            return (double[])m_functions[k].Calculate(encoded).Clone();
        }
    }
}
