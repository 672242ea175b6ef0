/*
 * Turns a CalGray colour into RGB from the space's white point and gamma, both read once in the
 * constructor. ToRgb clamps the single component to 0..1, raises it to the gamma and hands the
 * scaled white point to XyzToRgb; without a usable white point the result is an equal grey.
 */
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

        public CalGrayColorSpaceImpl(PdfArrayImpl colorSpaceArray, ICore provider)
        {
            m_array = colorSpaceArray;
            // A missing or non-dictionary second element leaves both the white point and the gamma
            // at their fallbacks: null and 1.
            PdfDictionaryImpl dictionary = colorSpaceArray.Count > 1 ? provider.GetDictionary(colorSpaceArray[1]) : null;
            m_whitePoint = dictionary != null ? ReadNumbers(provider, dictionary["WhitePoint"], 3) : null;
            m_gamma = dictionary != null ? dictionary.GetOptionalNumber("Gamma", 1, provider) : 1;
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
            // For example, a component of 0.5 with gamma 2.2 gives a ≈ 0.218.
            double a = Math.Pow(Clamp(components[0]), m_gamma);
            if (m_whitePoint == null)
                return new double[] { a, a, a };

            // XyzToRgb divides by the same white point, so any positive white point yields
            // D65-relative XYZ of (0.9505·a, a, 1.089·a).
            return XyzToRgb(m_whitePoint[0] * a, m_whitePoint[1] * a, m_whitePoint[2] * a, m_whitePoint);
        }
    }
}
