/*
 * Describes the one-component DeviceGray space. It matches the DeviceGray name, writes itself back
 * as that name, and turns a gray level into RGB by repeating it.
 */
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Colors
{
    internal partial class GrayColorSpaceImpl : ColorSpaceImpl
    {
        public const string FamilyName = "DeviceGray";

        public override string Name
        {
            get { return FamilyName; }
        }

        public override short ComponentCount
        {
            get { return 1; }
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
            // Only the first component is read, so extra entries are ignored and an empty array
            // throws.
            double gray = Clamp(components[0]);
            return new double[] { gray, gray, gray };
        }
    }
}
