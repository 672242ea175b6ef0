using System;

using BitMiracle.Quaralix.Pdf.Internal.Functions;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Colors
{
    /// <summary>
    /// The tint transform of a Separation or DeviceN space, from tints to the alternate space,
    /// through the function the array gives. When that function can't be read or gives the
    /// wrong number of values, the tints are shown as an ink on white: each alternate component
    /// takes the largest tint, with the additive spaces (gray, RGB) inverted.
    /// </summary>
    internal sealed partial class TintTransform
    {
        private static readonly LogWrapper Log = new LogWrapper("TintTransform");

        private readonly FunctionImpl m_function;
        private readonly int m_inputCount;
        private readonly int m_outputCount;
        private readonly bool m_additive;

        public TintTransform(IDocument document, PdfObjectImpl function, int inputCount, ColorSpaceImpl alternate)
        {
            m_inputCount = inputCount;
            m_outputCount = alternate.ComponentCount;
            m_additive = alternate is GrayColorSpaceImpl || alternate is RgbColorSpaceImpl;

            PdfDictionaryImpl dictionary = document.GetDictionary(function);
            if (dictionary == null)
                return;

            try
            {
                m_function = FunctionImpl.Create(dictionary, document);
            }
            catch (Exception e)
            {
                Log.Error(dictionary, "Failed to read the tint transform", e);
            }

            if (m_function != null && (m_function.InputCount != m_inputCount || m_function.OutputCount != m_outputCount))
            {
                Log.Warn(dictionary, "Tint transform has {0} inputs and {1} outputs", m_function.InputCount, m_function.OutputCount);
                m_function = null;
            }
        }

        public double[] Calculate(double[] tints)
        {
            if (m_function != null && tints.Length == m_inputCount)
                return (double[])m_function.Calculate((double[])tints.Clone()).Clone();

            double ink = 0;
            foreach (double tint in tints)
                ink = Math.Max(ink, tint);

            double[] result = new double[m_outputCount];
            for (int i = 0; i < m_outputCount; i++)
                result[i] = m_additive ? 1 - ink : (i == m_outputCount - 1 ? ink : 0);

            return result;
        }
    }
}
