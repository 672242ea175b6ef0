/*
 * Represents DeviceCMYK, found by name and written back as a name. Its initial colour is black,
 * and ToRgb subtracts each ink and black from 1.
 */
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Colors
{
    internal partial class CmykColorSpaceImpl : ColorSpaceImpl
    {
        public const string FamilyName = "DeviceCMYK";

        public override string Name
        {
            get { return FamilyName; }
        }

        public override short ComponentCount
        {
            get { return 4; }
        }

        public static bool Match(PdfNameImpl colorSpaceName)
        {
            return colorSpaceName.Value == FamilyName;
        }

        public override PdfObjectImpl GetColorSpaceObject()
        {
            return PdfNameImpl.CreateFromName(FamilyName);
        }

        /// <summary>
        /// The initial CMYK colour is black: no cyan, magenta or yellow, full black.
        /// </summary>
        public override double[] GetInitialColor()
        {
            return new double[] { 0, 0, 0, 1 };
        }

        public override double[] ToRgb(double[] components)
        {
            // For example, C = 0.2 and K = 0.5 give red 0.3, while C = 0.7 and K = 0.5 give −0.2,
            // which Clamp raises to 0.
            double k = components[3];
            return new double[]
            {
                Clamp(1 - components[0] - k),
                Clamp(1 - components[1] - k),
                Clamp(1 - components[2] - k),
            };
        }
    }
}
