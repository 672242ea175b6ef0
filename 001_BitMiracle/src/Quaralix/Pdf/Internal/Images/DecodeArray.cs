using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Images
{
    /// <summary>
    /// Helper methods to load and operate with the image's Decode array.
    /// </summary>
    internal static class DecodeArray
    {
        private static readonly LogWrapper Log = new LogWrapper("DecodeArray");

        /// <summary>
        /// Parses the specified Decode array.
        /// </summary>
        /// <param name="decodeArray">The Decode array.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>Parsed array or null if provided array is null or contains wrong elements.</returns>
        public static double[] Parse(PdfArrayImpl decodeArray, ICore provider)
        {
            if (decodeArray == null)
                return null;

            // One slot per entry, so an empty Decode array yields an empty result rather than
            // null.
            double[] result = new double[decodeArray.Count];
            for (int i = 0; i < result.Length; i++)
            {
                PdfNumberImpl tmpNumber = provider.GetNumber(decodeArray[i]);
                // A single entry that is not a number discards the whole array, so callers never
                // get partial values.
                if (tmpNumber == null)
                {
                    Log.Warn(decodeArray, "Image decode array has wrong format");
                    return null;
                }

                // Integer and real entries alike become doubles.
                result[i] = tmpNumber.RealValue;
            }

            return result;
        }
    }
}
