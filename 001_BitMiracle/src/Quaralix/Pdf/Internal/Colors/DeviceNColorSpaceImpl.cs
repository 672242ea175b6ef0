/*
 * Represents a DeviceN space with one tint per named colorant. The array needs at least four
 * elements: the family, the colorant names, the alternate space and the tint transform, with
 * attributes optional. ToRgb feeds the tints through the tint transform into the alternate space
 * and converts that colour with the alternate's own ToRgb. A fresh colour starts with every tint
 * at 1.
 */
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Colors
{
    /// <summary>
    /// [/DeviceN [names] alternate tintTransform attributes?]: one tint per colorant.
    /// </summary>
    internal partial class DeviceNColorSpaceImpl : ColorSpaceImpl
    {
        public const string FamilyName = "DeviceN";

        private readonly PdfArrayImpl m_array;
        private readonly short m_componentCount;
        private readonly ColorSpaceImpl m_alternate;
        private readonly TintTransform m_tintTransform;

        public DeviceNColorSpaceImpl(PdfArrayImpl colorSpaceArray, IDocument document)
        {
            // The element count is checked first so that the indexes 1 to 3 used below always
            // exist.
            if (colorSpaceArray.Count < 4)
                throw new PdfException("DeviceN color space array is too short.");

            m_array = colorSpaceArray;
            PdfArrayImpl names = document.GetArray(colorSpaceArray[1]);
            if (names == null || names.Count == 0)
                throw new PdfException("DeviceN color space has no colorant names.");

            // The number of colorant names is the component count; a missing or empty name array
            // throws instead.
            m_componentCount = (short)names.Count;
            // CreateNested throws when the array is too short or the alternate space is
            // unsupported, so m_alternate is never null.
            m_alternate = CreateNested(document, colorSpaceArray, 2);
            // The transform is given the tint count and the alternate space it must produce
            // colours for.
            m_tintTransform = new TintTransform(document, colorSpaceArray[3], m_componentCount, m_alternate);
        }

        public override string Name
        {
            get { return FamilyName; }
        }

        public override short ComponentCount
        {
            get { return m_componentCount; }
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
        /// Every tint starts at 1, full ink.
        /// </summary>
        public override double[] GetInitialColor()
        {
            // For example, three colorants give [1, 1, 1] instead of the base class's all-zero
            // array.
            double[] result = new double[m_componentCount];
            for (int i = 0; i < result.Length; i++)
                result[i] = 1;

            return result;
        }

        public override double[] ToRgb(double[] components)
        {
            // The conversion has two steps: the tints become alternate-space components, which
            // then become RGB.
            return m_alternate.ToRgb(m_tintTransform.Calculate(components));
        }
    }
}
