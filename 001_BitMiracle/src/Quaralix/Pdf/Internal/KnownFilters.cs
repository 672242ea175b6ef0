namespace BitMiracle.Quaralix.Pdf.Internal
{
    /// <summary>
    /// Maps filter names, full or abbreviated (as in inline images), to <see cref="Filter"/>.
    /// </summary>
    internal static partial class KnownFilters
    {
        /// <summary>
        /// Returns the filter with the given name, or <see cref="Filter.None"/> for a name that
        /// is not a standard filter.
        /// </summary>
        public static Filter FromString(string name)
        {
            switch (name)
            {
                case "ASCIIHexDecode":
                case "AHx":
                    return Filter.ASCIIHexDecode;

                case "ASCII85Decode":
                case "A85":
                    return Filter.ASCII85Decode;

                case "LZWDecode":
                case "LZW":
                    return Filter.LZWDecode;

                case "FlateDecode":
                case "Fl":
                    return Filter.FlateDecode;

                case "RunLengthDecode":
                case "RL":
                    return Filter.RunLengthDecode;

                case "CCITTFaxDecode":
                case "CCF":
                    return Filter.CCITTFaxDecode;

                case "JBIG2Decode":
                    return Filter.JBIG2Decode;

                case "DCTDecode":
                case "DCT":
                    return Filter.DCTDecode;

                case "JPXDecode":
                    return Filter.JPXDecode;

                case "Crypt":
                    return Filter.Crypt;
            }

            return Filter.None;
        }
    }
}
