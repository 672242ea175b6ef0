using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Colors
{
    /// <summary>
    /// /Pattern, or [/Pattern base] for uncoloured tiling patterns, whose colour is given in the
    /// base space next to the pattern name.
    /// </summary>
    internal partial class PatternColorSpaceImpl : ColorSpaceImpl
    {
        public const string FamilyName = "Pattern";

        private readonly PdfArrayImpl m_array;
        private readonly ColorSpaceImpl m_base;

        public PatternColorSpaceImpl()
        {
        }

        public PatternColorSpaceImpl(PdfArrayImpl colorSpaceArray, IDocument document)
        {
            m_array = colorSpaceArray;
            if (colorSpaceArray.Count > 1)
                m_base = CreateNested(document, colorSpaceArray, 1);
        }

        public override string Name
        {
            get { return FamilyName; }
        }

        /// <summary>
        /// The components of the base space; a coloured pattern has none.
        /// </summary>
        public override short ComponentCount
        {
            get { return m_base != null ? m_base.ComponentCount : (short)0; }
        }

        public static bool Match(PdfNameImpl colorSpaceName)
        {
            return colorSpaceName.Value == FamilyName;
        }

        public static bool Match(IDocument document, PdfArrayImpl colorSpaceArray)
        {
            return MatchFamily(document, colorSpaceArray, FamilyName);
        }

        public override PdfObjectImpl GetColorSpaceObject()
        {
            if (m_array != null)
                return m_array;

            return PdfNameImpl.CreateFromName(FamilyName);
        }

        public override double[] ToRgb(double[] components)
        {
            if (m_base != null && components.Length >= m_base.ComponentCount)
                return m_base.ToRgb(components);

            return new double[] { 0, 0, 0 };
        }
    }
}
