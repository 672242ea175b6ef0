/*
 * Builds an ICCBased colour space from an array whose second element is the profile stream, or
 * from raw profile bytes turned into such a stream and array. The profile's N must be 1, 3 or 4.
 * The alternate space is used only if its component count equals N; otherwise a device space of
 * that size takes its place. A Range of the right length replaces the default decode. ToRgb goes
 * through the alternate, and the profile data is never applied.
 */
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Colors
{
    /// <summary>
    /// [/ICCBased stream]: N components described by an ICC profile. Colours are shown through
    /// the /Alternate space, or through the device space with N components when there is none.
    /// </summary>
    internal partial class ColorProfileImpl : ColorSpaceImpl
    {
        public const string FamilyName = "ICCBased";

        private readonly PdfArrayImpl m_array;
        private readonly short m_componentCount;
        private readonly ColorSpaceImpl m_alternate;
        private readonly double[] m_range;

        public ColorProfileImpl(IDocument document, PdfArrayImpl colorSpaceArray)
        {
            m_array = colorSpaceArray;
            PdfStreamImpl stream = colorSpaceArray.Count > 1 ? document.GetStream(colorSpaceArray[1]) : null;
            // An array without a second element, or whose second element is not a stream, fails
            // here before N is read.
            if (stream == null)
                throw new PdfException("ICCBased color space has no profile stream.");

            PdfNumberImpl n = document.GetNumber(stream["N"]);
            if (n == null || (n.IntValue != 1 && n.IntValue != 3 && n.IntValue != 4))
                throw new PdfException("ICCBased color space has a wrong N.");

            m_componentCount = (short)n.IntValue;

            PdfObjectImpl alternate = stream["Alternate"];
            if (alternate != null)
                m_alternate = document.ColorSpaceFactory.CreateColorSpace(alternate);

            // The alternate is also replaced when the factory returns null. For example, N = 4
            // with /Alternate /DeviceRGB ends up as DeviceCMYK.
            if (m_alternate == null || m_alternate.ComponentCount != m_componentCount)
                m_alternate = createDeviceSpace(m_componentCount);

            PdfArrayImpl range = document.GetArray(stream["Range"]);
            // Range is kept only when it holds two numbers per component, e.g. 6 for N = 3; any
            // other length falls back to [0 1] per component.
            if (range != null && range.Count == m_componentCount * 2)
                m_range = range.ToDoubles(document);
        }

        /// <summary>
        /// An ICCBased colour space for the ICC profile data (as image files embed it); the
        /// profile becomes a stream of the document.
        /// </summary>
        public ColorProfileImpl(IDocument document, Stream profile)
            : this(document, createColorSpaceArray(document, profile))
        {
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

        public override double[] GetDefaultDecode(int bitsPerComponent)
        {
            // A copy is returned so that callers cannot change the stored range.
            if (m_range != null)
                return (double[])m_range.Clone();

            return base.GetDefaultDecode(bitsPerComponent);
        }

        public override double[] ToRgb(double[] components)
        {
            return m_alternate.ToRgb(components);
        }

        private static ColorSpaceImpl createDeviceSpace(int componentCount)
        {
            if (componentCount == 1)
                return new GrayColorSpaceImpl();

            if (componentCount == 3)
                return new RgbColorSpaceImpl();

            // The constructor only calls this with 1, 3 or 4, so the remaining case is 4.
            return new CmykColorSpaceImpl();
        }

        private static PdfArrayImpl createColorSpaceArray(IDocument document, Stream profile)
        {
            byte[] header = new byte[20];
            // The stream must be seekable. It is rewound again after the header read so that the
            // whole profile is stored from its first byte.
            profile.Position = 0;
            int read = profile.Read(header, 0, header.Length);
            profile.Position = 0;

            // The data colour space signature of the profile header, at offset 16.
            string signature = read == header.Length ? StringUtils.Latin1Encoding.GetString(header, 16, 4) : string.Empty;
            // An unknown signature, or a profile shorter than 20 bytes, leaves 0 here. The stream
            // then gets N = 0, and the chained constructor throws its wrong-N exception.
            int components = 0;
            if (signature == "GRAY")
                components = 1;
            else if (signature == "RGB " || signature == "Lab ")
                components = 3;
            else if (signature == "CMYK")
                components = 4;

            PdfStreamImpl stream = new PdfStreamImpl();
            stream.SetStream(document, profile, Filter.None);
            stream.AddNumber("N", components);
            // The stream is registered with the document before the array that refers to it is
            // built.
            document.Register(stream);

            PdfArrayImpl array = new PdfArrayImpl();
            array.AddName(FamilyName);
            array.Add(stream);
            return array;
        }
    }
}
