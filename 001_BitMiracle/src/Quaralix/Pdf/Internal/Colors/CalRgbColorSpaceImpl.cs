using System;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Colors
{
    /// <summary>
    /// [/CalRGB &lt;&lt;/WhitePoint /Gamma [GR GG GB] /Matrix [XA YA ZA XB YB ZB XC YC ZC]&gt;&gt;]:
    /// A, B and C raised to their gammas and mixed through the matrix give XYZ.
    /// </summary>
    internal partial class CalRgbColorSpaceImpl : ColorSpaceImpl
    {
        public const string FamilyName = "CalRGB";

        private readonly PdfArrayImpl m_array;
        private readonly double[] m_whitePoint;
        private readonly double[] m_gamma = { 1, 1, 1 };
        private readonly double[] m_matrix;

        public CalRgbColorSpaceImpl(PdfArrayImpl colorSpaceArray, ICore provider)
        {
            m_array = colorSpaceArray;
            PdfDictionaryImpl dictionary = colorSpaceArray.Count > 1 ? provider.GetDictionary(colorSpaceArray[1]) : null;
            if (dictionary != null)
            {
                m_whitePoint = ReadNumbers(provider, dictionary["WhitePoint"], 3);
                m_gamma = ReadNumbers(provider, dictionary["Gamma"], 3) ?? m_gamma;
                m_matrix = ReadNumbers(provider, dictionary["Matrix"], 9);
            }
        }

        public override string Name
        {
            get { return FamilyName; }
        }

        public override short ComponentCount
        {
            get { return 3; }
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
            double a = Math.Pow(Clamp(components[0]), m_gamma[0]);
            double b = Math.Pow(Clamp(components[1]), m_gamma[1]);
            double c = Math.Pow(Clamp(components[2]), m_gamma[2]);

            // Without a matrix the components are taken as they are, which is what the identity
            // matrix would give relative to the white point.
            if (m_matrix == null || m_whitePoint == null)
                return new double[] { a, b, c };

            double x = m_matrix[0] * a + m_matrix[3] * b + m_matrix[6] * c;
            double y = m_matrix[1] * a + m_matrix[4] * b + m_matrix[7] * c;
            double z = m_matrix[2] * a + m_matrix[5] * b + m_matrix[8] * c;
            return XyzToRgb(x, y, z, m_whitePoint);
        }
    }
}
