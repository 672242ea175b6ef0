/*
 * Converts CIE L*a*b* colours from a Lab colour space array to RGB. The constructor reads the
 * optional dictionary at index 1 and takes WhitePoint and Range from it when ReadNumbers gives
 * values, keeping the defaults otherwise. ToRgb clamps each component into its range, inverts the
 * L*a*b* formulas to get XYZ, and hands XYZ with the white point to XyzToRgb.
 */
using System;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Colors
{
    /// <summary>
    /// [/Lab &lt;&lt;/WhitePoint /Range [amin amax bmin bmax]&gt;&gt;]: L* in 0…100, a* and b* in the
    /// range (−100…100 when absent).
    /// </summary>
    internal partial class LabColorSpaceImpl : ColorSpaceImpl
    {
        public const string FamilyName = "Lab";

        private readonly PdfArrayImpl m_array;
        private readonly double[] m_whitePoint = { 0.9505, 1, 1.089 };
        private readonly double[] m_range = { -100, 100, -100, 100 };

        public LabColorSpaceImpl(PdfArrayImpl colorSpaceArray, ICore provider)
        {
            m_array = colorSpaceArray;
            // A one-element array, or a null from GetDictionary, leaves both defaults in place.
            PdfDictionaryImpl dictionary = colorSpaceArray.Count > 1 ? provider.GetDictionary(colorSpaceArray[1]) : null;
            if (dictionary != null)
            {
                // A null from ReadNumbers keeps the default, so a file may set Range without
                // WhitePoint.
                m_whitePoint = ReadNumbers(provider, dictionary["WhitePoint"], 3) ?? m_whitePoint;
                m_range = ReadNumbers(provider, dictionary["Range"], 4) ?? m_range;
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

        /// <summary>
        /// L* = 0 and a*, b* = 0 brought into the range.
        /// </summary>
        public override double[] GetInitialColor()
        {
            return new double[]
            {
                0,
                Math.Max(m_range[0], Math.Min(m_range[1], 0)),
                Math.Max(m_range[2], Math.Min(m_range[3], 0)),
            };
        }

        public override double[] GetDefaultDecode(int bitsPerComponent)
        {
            // The pairs give L* over 0…100, then a* and b* over the Range; the bit depth does not
            // change them.
            return new double[] { 0, 100, m_range[0], m_range[1], m_range[2], m_range[3] };
        }

        public override double[] ToRgb(double[] components)
        {
            double l = Math.Max(0, Math.Min(100, components[0]));
            double a = Math.Max(m_range[0], Math.Min(m_range[1], components[1]));
            double b = Math.Max(m_range[2], Math.Min(m_range[3], components[2]));

            // For L* = 100 and a* = b* = 0, m is 1 and inverse(1) is 1, so X, Y and Z equal the
            // white point itself.
            double m = (l + 16) / 116;
            double x = m_whitePoint[0] * inverse(m + a / 500);
            double y = m_whitePoint[1] * inverse(m);
            double z = m_whitePoint[2] * inverse(m - b / 200);
            return XyzToRgb(x, y, z, m_whitePoint);
        }

        private static double inverse(double value)
        {
            // 6/29 is the break point of the L*a*b* curve; below it the linear segment
            // 3·(6/29)²·(t − 4/29) is used, and 3·36/841 gives 108/841.
            if (value >= 6.0 / 29)
                return value * value * value;

            return 108.0 / 841 * (value - 4.0 / 29);
        }
    }
}
