/*
 * Models a one-tint Separation colour space array, which must have at least four entries. The
 * constructor reads the colorant name, builds the alternate space from index 2 and wraps index 3
 * in a TintTransform with one input. ToRgb handles the colorants None and All itself and sends any
 * other tint through the transform into the alternate space.
 */
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Colors
{
    /// <summary>
    /// [/Separation name alternate tintTransform]: one tint, 0 = no ink, 1 = full ink.
    /// </summary>
    internal partial class SeparationColorSpaceImpl : ColorSpaceImpl
    {
        public const string FamilyName = "Separation";

        private readonly PdfArrayImpl m_array;
        private readonly string m_colorantName;
        private readonly ColorSpaceImpl m_alternate;
        private readonly TintTransform m_tintTransform;

        public SeparationColorSpaceImpl(PdfArrayImpl colorSpaceArray, IDocument document)
        {
            if (colorSpaceArray.Count < 4)
                throw new PdfException("Separation color space array is too short.");

            m_array = colorSpaceArray;
            PdfNameImpl name = document.GetName(colorSpaceArray[1]);
            // When GetName gives null, the name is empty, which matches neither None nor All, so
            // the tint transform is used.
            m_colorantName = name != null ? name.Value : string.Empty;
            m_alternate = CreateNested(document, colorSpaceArray, 2);
            // The alternate must exist first, because TintTransform reads its component count and
            // type.
            m_tintTransform = new TintTransform(document, colorSpaceArray[3], 1, m_alternate);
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

        /// <summary>
        /// The initial tint is 1, full ink.
        /// </summary>
        public override double[] GetInitialColor()
        {
            return new double[] { 1 };
        }

        public override double[] ToRgb(double[] components)
        {
            // /None paints nothing (white here); /All is every colorant, shown as its tint of
            // black.
            if (m_colorantName == "None")
                return new double[] { 1, 1, 1 };

            if (m_colorantName == "All")
            {
                // A tint of 0.25 gives Clamp(0.75) for each of R, G and B.
                double value = Clamp(1 - components[0]);
                return new double[] { value, value, value };
            }

            return m_alternate.ToRgb(m_tintTransform.Calculate(components));
        }
    }
}
