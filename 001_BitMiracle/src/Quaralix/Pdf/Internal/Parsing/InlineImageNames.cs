using System.Collections.Generic;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Parsing
{
    /// <summary>
    /// The abbreviations an inline image may use for its keys, colour spaces and filters, and
    /// the step that turns an inline image into an ordinary image stream with the full names.
    /// </summary>
    internal static partial class InlineImageNames
    {
        private static readonly Dictionary<string, string> Keys = new Dictionary<string, string>
        {
            { "BPC", "BitsPerComponent" },
            { "CS", "ColorSpace" },
            { "D", "Decode" },
            { "DP", "DecodeParms" },
            { "F", "Filter" },
            { "H", "Height" },
            { "IM", "ImageMask" },
            { "I", "Interpolate" },
            { "W", "Width" },
            { "L", "Length" },
        };

        private static readonly Dictionary<string, string> ColorSpaces = new Dictionary<string, string>
        {
            { "G", "DeviceGray" },
            { "RGB", "DeviceRGB" },
            { "CMYK", "DeviceCMYK" },
            { "I", "Indexed" },
        };

        private static readonly Dictionary<string, string> Filters = new Dictionary<string, string>
        {
            { "AHx", "ASCIIHexDecode" },
            { "A85", "ASCII85Decode" },
            { "LZW", "LZWDecode" },
            { "Fl", "FlateDecode" },
            { "RL", "RunLengthDecode" },
            { "CCF", "CCITTFaxDecode" },
            { "DCT", "DCTDecode" },
        };

        /// <summary>
        /// The number of colour components for a colour space written in an inline image, or -1
        /// when it is missing or names a resource.
        /// </summary>
        public static int GetComponentCount(PdfObjectImpl colorSpace)
        {
            PdfArrayImpl array = colorSpace as PdfArrayImpl;
            if (array != null)
                colorSpace = array.Count > 0 ? array[0] : null;

            PdfNameImpl name = colorSpace as PdfNameImpl;
            if (name == null)
                return -1;

            switch (expand(ColorSpaces, name.Value))
            {
                case "DeviceGray":
                case "CalGray":
                case "Indexed":
                case "Separation":
                    return 1;

                case "DeviceRGB":
                case "CalRGB":
                case "Lab":
                    return 3;

                case "DeviceCMYK":
                    return 4;
            }

            return -1;
        }

        /// <summary>
        /// Builds the image XObject stream an inline image stands for: full key names, full colour
        /// space and filter names, and the data as the stream's (still encoded) contents.
        /// </summary>
        public static PdfStreamImpl ToImageStream(ICore provider, PdfDictionaryImpl inlineDictionary, byte[] data)
        {
            PdfStreamImpl stream = PdfStreamImpl.FromStream(provider.CreateStream(data));
            stream.Add("Type", PdfNameImpl.CreateFromName("XObject"));
            stream.Add("Subtype", PdfNameImpl.CreateFromName("Image"));
            foreach (string key in inlineDictionary.Keys)
            {
                string fullKey = expand(Keys, key);
                PdfObjectImpl value = inlineDictionary[key];
                if (fullKey == "ColorSpace")
                    value = expandColorSpace(value);
                else if (fullKey == "Filter")
                    value = expandNames(value, Filters);

                if (fullKey != "Length")
                    stream.Add(fullKey, value);
            }

            return stream;
        }

        private static PdfObjectImpl expandColorSpace(PdfObjectImpl value)
        {
            PdfArrayImpl array = value as PdfArrayImpl;
            if (array == null)
                return expandNames(value, ColorSpaces);

            // [/I /RGB 255 <…>]: the family and the base colour space may both be abbreviated.
            PdfArrayImpl result = new PdfArrayImpl();
            for (int i = 0; i < array.Count; i++)
                result.Add(i < 2 ? expandNames(array[i], ColorSpaces) : array[i]);

            return result;
        }

        private static PdfObjectImpl expandNames(PdfObjectImpl value, Dictionary<string, string> names)
        {
            PdfNameImpl name = value as PdfNameImpl;
            if (name != null)
                return PdfNameImpl.CreateFromName(expand(names, name.Value));

            PdfArrayImpl array = value as PdfArrayImpl;
            if (array == null)
                return value;

            PdfArrayImpl result = new PdfArrayImpl();
            for (int i = 0; i < array.Count; i++)
                result.Add(expandNames(array[i], names));

            return result;
        }

        private static string expand(Dictionary<string, string> names, string value)
        {
            string full;
            if (names.TryGetValue(value, out full))
                return full;

            return value;
        }
    }
}
