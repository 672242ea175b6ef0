using System;
using System.Collections.Generic;

using BitMiracle.Quaralix.Pdf.Internal.Encodings;
using BitMiracle.Quaralix.Pdf.Internal.Fonts;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Core
{
    internal static class ParserUtils
    {
        private static readonly LogWrapper Log = new LogWrapper("ParserUtils");

        public const int TrailerSearchSize = 1024;

        private const string NotDefinedCharacter = "?";

        /// <summary>
        /// Retrieves the width for a character.
        /// </summary>
        /// <param name="ch">A character.</param>
        /// <param name="firstChar">The first character code defined in the font's Widths array.</param>
        /// <param name="lastChar">The last character code defined in the font's Widths array.</param>
        /// <param name="widths">The widths.</param>
        /// <param name="defaultWidth">The width.</param>
        /// <returns>The width for the character in character space units.</returns>
        public static int GetCharWidth(
            char ch, char firstChar, char lastChar, Dictionary<char, int> widths, int defaultWidth)
        {
            // Codes outside the FirstChar..LastChar range never consult the widths table.
            if (ch < firstChar || ch > lastChar)
                return defaultWidth;

            int w;
            if (widths.TryGetValue(ch, out w))
                return w;

            return defaultWidth;
        }

        public static bool GetUnicodeSymbol(ToUnicodeStream toUnicode, ushort cid, out string unicode)
        {
            if (toUnicode.TryGetUnicode(cid, out unicode))
                return true;

            // On a failed lookup the caller still gets a printable placeholder and a false result.
            unicode = NotDefinedCharacter;
            return false;
        }

        public static void ParseWidths(
            ICore provider, PdfArrayImpl widthsArray, char firstChar, char lastChar, int missingWidth,
            Dictionary<char, int> widths)
        {
            int widthsCount = widthsArray.Count;
            // For FirstChar 32 and LastChar 126 the expected count is 95 entries.
            int expectedCount = lastChar - firstChar + 1;
            if (widthsCount != expectedCount)
            {
                Log.Warn("Widths array has unexpected length. Expected {0}, actual is {1}", expectedCount, widthsCount);
                Log.Warn("MissingWidth value will be used for all missing elements");
            }

            // i and code advance together, so entry i holds the width of code firstChar + i.
            int i = 0;
            int code = firstChar;
            // A longer array is read in full, so codes past lastChar also receive widths.
            for (; i < widthsCount; i++, code++)
            {
                int width = (int)widthsArray.GetRequiredNumber(i, provider);
                widths[(char)code] = width;
            }

            // A shorter array is padded with missingWidth up to lastChar; a mismatch only logs and
            // is never an error.
            for (; i < expectedCount; i++, code++)
                widths[(char)code] = missingWidth;
        }

        public static PdfStringImpl IdToBinary(byte[] id)
        {
            // The identifier is always 16 bytes: longer input is cut off, and shorter input is
            // padded with zero bytes.
            byte[] header = new byte[16];
            Buffer.BlockCopy(id, 0, header, 0, Math.Min(id.Length, header.Length));
            return PdfStringImpl.CreateHexString(header);
        }

        public static string ToUnicode(
            byte bt, ToUnicodeStream toUnicode, ICharacterEncoding encoding)
        {
            // A ToUnicode mapping takes priority over the font encoding.
            if (toUnicode != null)
            {
                string result;
                if (GetUnicodeSymbol(toUnicode, bt, out result))
                    return result;
            }

            var bytes = new[] { bt };

            // Always use Latin1. It's the only encoding where 'character code == byte'
            // and that's the guarantee that we can pass original bytes to the converter
            string textValue = StringUtils.Latin1Encoding.GetString(bytes, 0, bytes.Length);
            return parseString(bytes, textValue, encoding);
        }

        /// <summary>
        /// Transforms a string in PDF format to .NET string.
        /// </summary>
        private static string parseString(byte[] textBytes, string textValue, ICharacterEncoding encoding)
        {
            if (encoding != null)
                return encoding.GetString(textBytes);

            return textValue;
        }
    }
}
