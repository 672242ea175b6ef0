/*
 * Describes the three-component DeviceRGB space. It matches and writes the DeviceRGB name, and
 * returns the first three components, each passed through Clamp, as the RGB colour.
 */
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Colors
{
    internal partial class RgbColorSpaceImpl : ColorSpaceImpl
    {
        public const string FamilyName = "DeviceRGB";

        public override string Name
        {
            get { return FamilyName; }
        }

        public override short ComponentCount
        {
            get { return 3; }
        }

        public static bool Match(PdfNameImpl colorSpaceName)
        {
            return colorSpaceName.Value == FamilyName;
        }

        public override PdfObjectImpl GetColorSpaceObject()
        {
            return PdfNameImpl.CreateFromName(FamilyName);
        }

        public override double[] ToRgb(double[] components)
        {
            // Arrays shorter than three throw, and entries past the third are ignored.
            return new double[] { Clamp(components[0]), Clamp(components[1]), Clamp(components[2]) };
        }
    }
}
