using System;

using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.Pdf.Internal.Colors
{
    /// <summary>
    /// [/Indexed base hival lookup]: a colour is an index into a table of hival + 1 colours of
    /// the base space, each one byte per base component.
    /// </summary>
    internal partial class IndexedColorSpaceImpl : ColorSpaceImpl
    {
        public const string FamilyName = "Indexed";

        private readonly PdfArrayImpl m_array;
        private readonly ColorSpaceImpl m_base;
        private readonly int m_numberOfColors;
        private readonly byte[] m_bytes;

        public IndexedColorSpaceImpl(PdfArrayImpl colorSpaceArray, IDocument document)
        {
            if (colorSpaceArray.Count < 4)
                throw new PdfException("Indexed color space array is too short.");

            m_array = colorSpaceArray;
            m_base = CreateNested(document, colorSpaceArray, 1);

            PdfNumberImpl hival = document.GetNumber(colorSpaceArray[2]);
            if (hival == null)
                throw new PdfException("Indexed color space has no hival.");

            m_numberOfColors = (int)Math.Max(0, Math.Min(255, hival.IntValue)) + 1;
            m_bytes = readLookup(document, colorSpaceArray[3]);
        }

        public override string Name
        {
            get { return FamilyName; }
        }

        public override short ComponentCount
        {
            get { return 1; }
        }

        public ColorSpaceImpl BaseColorSpace
        {
            get { return m_base; }
        }

        public int NumberOfColors
        {
            get { return m_numberOfColors; }
        }

        /// <summary>
        /// The colour table as stored: NumberOfColors entries of BaseColorSpace.ComponentCount
        /// bytes (it may be shorter when the file is damaged).
        /// </summary>
        public byte[] Bytes
        {
            get { return m_bytes; }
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
        /// Indexes run over 0 … 2^bpc − 1.
        /// </summary>
        public override double[] GetDefaultDecode(int bitsPerComponent)
        {
            return new double[] { 0, (1 << bitsPerComponent) - 1 };
        }

        public override double[] ToRgb(double[] components)
        {
            return m_base.ToRgb(getBaseColor(components[0]));
        }

        /// <summary>
        /// The base-space colour an index stands for; table bytes are spread over the base
        /// space's decode range (0…1 for most, 0…100 and the a*/b* range for Lab).
        /// </summary>
        private double[] getBaseColor(double index)
        {
            int baseCount = m_base.ComponentCount;
            int entry = (int)Math.Round(index);
            entry = Math.Max(0, Math.Min(m_numberOfColors - 1, entry));

            double[] range = m_base.GetDefaultDecode(8);
            double[] result = new double[baseCount];
            for (int i = 0; i < baseCount; i++)
            {
                int position = entry * baseCount + i;
                double value = position < m_bytes.Length ? m_bytes[position] / 255.0 : 0;
                result[i] = range[i * 2] + value * (range[i * 2 + 1] - range[i * 2]);
            }

            return result;
        }

        private static byte[] readLookup(IDocument document, PdfObjectImpl lookup)
        {
            PdfStringImpl text = document.GetString(lookup);
            if (text != null)
                return text.GetBytes();

            PdfStreamImpl stream = document.GetStream(lookup);
            if (stream == null)
                throw new PdfException("Indexed color space has no lookup table.");

            return stream.GetDecodedStream(document).ToArray();
        }
    }
}
