using System;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Colors
{
    /// <summary>
    /// A colour space as ColorSpaceFactory builds it from a name or an array. Colour values are
    /// the component values after the image or operator decode step (for Indexed: the index).
    /// </summary>
    internal abstract partial class ColorSpaceImpl
    {
        /// <summary>
        /// The family name: DeviceGray, CalRGB, Indexed, ….
        /// </summary>
        public abstract string Name { get; }

        public abstract short ComponentCount { get; }

        /// <summary>
        /// The object to write where this colour space is named: a name for the device spaces,
        /// the array it was read from for the others.
        /// </summary>
        public abstract PdfObjectImpl GetColorSpaceObject();

        /// <summary>
        /// Red, green and blue in 0…1 for a colour of this space.
        /// </summary>
        public abstract double[] ToRgb(double[] components);

        /// <summary>
        /// The colour cs/CS set before any sc/scn: black for the device spaces.
        /// </summary>
        public virtual double[] GetInitialColor()
        {
            return new double[ComponentCount];
        }

        /// <summary>
        /// The Decode array an image in this space has when it gives none: [0 1] per component.
        /// </summary>
        public virtual double[] GetDefaultDecode(int bitsPerComponent)
        {
            double[] result = new double[ComponentCount * 2];
            for (int i = 0; i < ComponentCount; i++)
                result[i * 2 + 1] = 1;

            return result;
        }

        public override string ToString()
        {
            return Name;
        }

        protected static double Clamp(double value)
        {
            return Math.Max(0, Math.Min(1, value));
        }

        /// <summary>
        /// CIE XYZ relative to the given white point to sRGB: the white point is scaled onto D65,
        /// then the sRGB matrix and transfer curve apply.
        /// </summary>
        protected static double[] XyzToRgb(double x, double y, double z, double[] whitePoint)
        {
            const double D65X = 0.9505;
            const double D65Z = 1.089;
            if (whitePoint != null && whitePoint.Length == 3 && whitePoint[0] > 0 && whitePoint[1] > 0 && whitePoint[2] > 0)
            {
                x = x / whitePoint[0] * D65X;
                y = y / whitePoint[1];
                z = z / whitePoint[2] * D65Z;
            }

            double r = 3.2406 * x - 1.5372 * y - 0.4986 * z;
            double g = -0.9689 * x + 1.8758 * y + 0.0415 * z;
            double b = 0.0557 * x - 0.2040 * y + 1.0570 * z;
            return new double[] { gammaCorrect(r), gammaCorrect(g), gammaCorrect(b) };
        }

        /// <summary>
        /// True when the array's first element is the given family name.
        /// </summary>
        protected static bool MatchFamily(ICore provider, PdfArrayImpl colorSpaceArray, string family)
        {
            if (colorSpaceArray == null || colorSpaceArray.Count == 0)
                return false;

            PdfNameImpl name = provider.GetName(colorSpaceArray[0]);
            return name != null && name.Value == family;
        }

        /// <summary>
        /// The colour space the array names at the index (a base or alternate space).
        /// </summary>
        protected static ColorSpaceImpl CreateNested(IDocument document, PdfArrayImpl colorSpaceArray, int index)
        {
            if (colorSpaceArray.Count <= index)
                throw new PdfException("Color space array is too short.");

            ColorSpaceImpl result = document.ColorSpaceFactory.CreateColorSpace(colorSpaceArray[index]);
            if (result == null)
                throw new PdfException("Unsupported nested color space.");

            return result;
        }

        /// <summary>
        /// The numbers of an array of the given length, or null.
        /// </summary>
        protected static double[] ReadNumbers(ICore provider, PdfObjectImpl value, int count)
        {
            PdfArrayImpl array = provider.GetArray(value);
            if (array == null || array.Count != count)
                return null;

            double[] result = new double[count];
            for (int i = 0; i < count; i++)
            {
                PdfNumberImpl number = provider.GetNumber(array[i]);
                if (number == null)
                    return null;

                result[i] = number.RealValue;
            }

            return result;
        }

        private static double gammaCorrect(double linear)
        {
            linear = Clamp(linear);
            if (linear <= 0.0031308)
                return 12.92 * linear;

            return 1.055 * Math.Pow(linear, 1 / 2.4) - 0.055;
        }
    }
}
