using System;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Colors
{
    /// <summary>
    /// [/CalGray &lt;&lt;/WhitePoint [Xw Yw Zw] /Gamma G&gt;&gt;]: A maps to XYZ = white · A^G.
    /// </summary>
    internal partial class CalGrayColorSpaceImpl : ColorSpaceImpl
    {
        public const string FamilyName = "CalGray";

        private readonly PdfArrayImpl m_array;
        private readonly double[] m_whitePoint;
        private readonly double m_gamma;

        public CalGrayColorSpaceImpl(PdfArrayImpl colorSpaceArray)
            : this(colorSpaceArray, null)
        {
        }

        public CalGrayColorSpaceImpl(PdfArrayImpl colorSpaceArray, ICore provider)
        {
            m_array = colorSpaceArray;
            PdfDictionaryImpl dictionary = colorSpaceArray.Count > 1 ? CalGrayColorSpaceImpl.GetDirect(provider, colorSpaceArray[1]) as PdfDictionaryImpl : null;
            m_whitePoint = dictionary != null ? ReadNumbers(provider, dictionary["WhitePoint"], 3) : null;
            m_gamma = 1;
            PdfNumberImpl gamma = dictionary != null ? GetDirect(provider, dictionary["Gamma"]) as PdfNumberImpl : null;
            if (gamma != null)
                m_gamma = gamma.RealValue;
        }

        public override string Name
        {
            get { return FamilyName; }
        }

        public override short ComponentCount
        {
            get { return 1; }
        }

        public static bool Match(IDocument document, PdfArrayImpl colorSpaceArray)
        {
            return MatchFamily(document, colorSpaceArray, FamilyName);
        }

        public override PdfObjectImpl GetColorSpaceObject()
        {
            return m_array;
        }

        public override double[] ToRgb(double[] components)
        {
            double a = Math.Pow(Clamp(components[0]), m_gamma);
            if (m_whitePoint == null)
                return new double[] { a, a, a };

            return XyzToRgb(m_whitePoint[0] * a, m_whitePoint[1] * a, m_whitePoint[2] * a, m_whitePoint);
        }

        /// <summary>
        /// The numbers of an array of the given length, or null.
        /// </summary>
        /// <summary>
        /// The object a value stands for; without a provider only direct values are seen.
        /// </summary>
        internal static PdfObjectImpl GetDirect(ICore provider, PdfObjectImpl value)
        {
            if (value == null || provider == null)
                return value;

            return provider.GetDirectObject(value);
        }

        internal static double[] ReadNumbers(ICore provider, PdfObjectImpl value, int count)
        {
            PdfArrayImpl array = GetDirect(provider, value) as PdfArrayImpl;
            if (array == null || array.Count != count)
                return null;

            double[] result = new double[count];
            for (int i = 0; i < count; i++)
            {
                PdfNumberImpl number = GetDirect(provider, array[i]) as PdfNumberImpl;
                if (number == null)
                    return null;

                result[i] = number.RealValue;
            }

            return result;
        }
    }
}
