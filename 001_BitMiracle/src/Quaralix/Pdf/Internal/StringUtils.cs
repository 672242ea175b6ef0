using System;
using System.Text;
using System.Text.RegularExpressions;
using BitMiracle.Quaralix.Pdf.Internal.Core;
using BitMiracle.Quaralix.Pdf.Internal.Encodings;
using NumberStyles = System.Globalization.NumberStyles;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    /// <summary>
    /// Helper methods to work with strings.
    /// </summary>
    internal static class StringUtils
    {
        /// <summary>
        /// Format for real number: short version.
        /// </summary>
        private const string ShortRealFormat = "0.###";

        /// <summary>
        /// Format for real number: long version.
        /// </summary>
        private const string LongRealFormat = "0.#####";

        /// <summary>
        /// Used character encoding: PDFDocEncoding.
        /// </summary>
        public static readonly CharacterEncoding PdfDocEncoding = new CharacterEncoding("PDFDocEncoding");

        /// <summary>
        /// Used character encoding: Latin1.
        /// </summary>
        public static readonly System.Text.Encoding Latin1Encoding = System.Text.Encoding.GetEncoding("Latin1");

        /// <summary>
        /// Used character encoding: UTF8.
        /// </summary>
        public static readonly System.Text.Encoding DefaultEncoding = System.Text.Encoding.UTF8;

        /// <summary>
        /// The log.
        /// </summary>
        private static readonly LogWrapper Log = new LogWrapper("StringUtils");

        /// <summary>
        /// Determines whether the string is in ANSI encoding. 
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>
        /// <c>true</c> if the string in ANSI encoding; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsANSI(string text)
        {
            // Codes up to 255 cover the Latin-1 range, and codes up to 127 cover ASCII.
            return allCodesLessEqualThan(255, text);
        }

        /// <summary>
        /// Determines whether the string is in ASCII encoding. 
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>
        /// <c>true</c> if the string in ASCII encoding; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsASCII(string text)
        {
            return allCodesLessEqualThan(127, text);
        }

        /// <summary>
        /// Determines whether the specified char is space. 
        /// </summary>
        /// <param name="b">The char.</param>
        /// <returns>
        /// <c>true</c> if the specified char is space; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsSpace(byte b)
        {
            // Only the space character counts. Tabs and line breaks do not.
            return b == ' ';
        }

        /// <summary>
        /// Determines whether the specified char is space. 
        /// </summary>
        /// <param name="c">The char.</param>
        /// <returns>
        /// <c>true</c> if the specified char is space; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsSpace(char c)
        {
            return (c == ' ');
        }

        /// <summary>
        /// Determines whether the specified char is a digit.
        /// </summary>
        /// <param name="b">The char.</param>
        /// <returns><c>true</c> if the specified char is a digit; otherwise, <c>false</c>.</returns>
        public static bool IsDigit(byte b)
        {
            char c = (char)b;
            return ((c >= '0') && (c <= '9'));
        }

        /// <summary>
        /// Determines whether the specified char is a digit, plus or minus sign, or a decimal point.
        /// </summary>
        /// <param name="b">The char.</param>
        /// <returns><c>true</c> if the specified char is a digit, plus or minus sign, or a decimal point; otherwise, <c>false</c>.</returns>
        public static bool IsDigitOrSign(this byte b)
        {
            char c = (char)b;
            // '.' and signs are accepted, but exponent letters are not.
            return ((c >= '0') && (c <= '9') || (c == '+') || (c == '-') || (c == '.'));
        }

        /// <summary>
        /// Determines whether the specified char is hexademical digit.
        /// </summary>
        /// <param name="b">The character to check.</param>
        /// <returns>
        ///   <c>True</c> if <paramref name="b"/> is hexademical digit; otherwise <c>false</c>.
        /// </returns>
        public static bool IsHexademical(byte b)
        {
            const string digits = "0123456789ABCDEFabcdef";
            // The byte is treated as a character, so only 0-9, A-F and a-f match.
            return (0 <= digits.IndexOf((char)b));
        }

        /// <summary>
        /// Converts byte array to long value.
        /// </summary>
        /// <param name="bytes">The byte array with stored value.</param>
        /// <param name="offset">The offset in <paramref name="bytes"/> where stored value starts.</param>
        /// <param name="count">The length of stored value.</param>
        /// <returns>The long value.</returns>
        public static long BytesToLong(byte[] bytes, int offset, int count)
        {
            int j = offset;
            int max = offset + count;
            byte c = bytes[j++];

            bool negative = false;
            if (c == (byte)'-')
            {
                negative = true;
                // Repeated leading minus signs count as one, so "--5" gives -5. The first byte is
                // read before the length is checked, so count must be at least 1.
                while (c == (byte)'-')
                    c = bytes[j++];
            }
            else if (c == (byte)'+')
                c = bytes[j++];

            long n = 0;
            while (true)
            {
                var d = c - 48;
                if (d < 0 || d >= 10)
                    throw new System.FormatException();

                // 922337203685477580 is (long.MaxValue - 7) / 10, the largest value that can take
                // another digit. Only digits up to 7 may follow it, so n * 10 + d never exceeds
                // 9223372036854775807.
                const long max_pos_long = (long.MaxValue - 7) / 10;     // Though not exactly - 
                if (n < max_pos_long || n == max_pos_long && d <= 7)    // could've been 9223372036854775807
                {
                    // do not use Math.Pow() here
                    n *= 10;
                    n += d;
                }
                else
                    throw new System.OverflowException();

                if (j == max)
                    break;

                c = bytes[j++];
            }

            // The magnitude is at most long.MaxValue, so the most negative result is
            // -9223372036854775807.
            if (negative)
                n = -n;
            return n;
        }

        /// <summary>
        /// Converts byte array to double value.
        /// </summary>
        /// <param name="bytes">The byte array with stored value.</param>
        /// <param name="offset">The offset in <paramref name="bytes"/> where stored value starts.</param>
        /// <param name="count">The length of stored value.</param>
        /// <returns>The double value.</returns>
        public static double BytesToDouble(byte[] bytes, int offset, int count)
        {
            int j = offset;
            int max = offset + count;
            byte c = bytes[j++];

            bool negative = false;
            if (c == (byte)'-')
            {
                negative = true;
                // Handle cases when there is "--" at start of the number
                while (c == (byte)'-')
                    c = bytes[j++];
            }
            else if (c == (byte)'+')
                c = bytes[j++];

            double n = 0;
            while (true)
            {
                // Unlike BytesToLong, a non-digit ends the integer part instead of throwing, so
                // the rest is checked for a fraction or an exponent.
                var d = c - 48;
                if (d < 0 || d >= 10)
                    break;

                const double max_pos_long = (long.MaxValue - 7 + 2d) / 10;  // Though not exactly - 
                if (n < max_pos_long || n == max_pos_long && d <= 7)        // could've been 9223372036854775807
                {
                    n *= 10;
                    n += d;
                }
                else
                    throw new System.OverflowException();

                if (j == max)
                    break;

                c = bytes[j++];
            }

            // A trailing '.' with nothing after it is ignored.
            if (c == '.' && j < max)
            {
                c = bytes[j++];

                double factor = 10;
                while (true)
                {
                    var d = c - 48;
                    if (d < 0 || d >= 10)
                        break;

                    // Each fractional digit adds d / 10^k, e.g. "3.25" gives 3 + 2/10 + 5/100.
                    n += d / factor;
                    if (j == max)
                        break;

                    c = bytes[j++];
                    factor *= 10;
                }
            }

            if ((c == 'e' || c == 'E') && j < max)
            {
                // Currently Quaralix does not support exponent in real numbers
                // according to ISO 32000:
                //
                //     No exponential format is permitted
                //
                // But on practice we need to handle some invalid files so we add
                // an experimental routine to support exponents in input real values.

                // The exponent is parsed as a signed integer, so a malformed exponent throws
                // FormatException or OverflowException instead of ending the number.
                long e = BytesToLong(bytes, j, max - j);
                n *= System.Math.Pow(10, e);
            }

            if (negative)
                n = -n;
            return n;
        }

        /// <summary>
        /// Converts hex string to integer.
        /// </summary>
        /// <param name="hex">The hex.</param>
        /// <returns>Converted value.</returns>
        public static int HexToInt(string hex)
        {
            // No "0x" prefix is allowed. Values from 80000000 up come out negative, e.g.
            // "FFFFFFFF" gives -1.
            return int.Parse(hex, System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts string to double.
        /// </summary>
        /// <param name="real">The real in string representation.</param>
        /// <param name="onError">The method to call if there was error in conversion.</param>
        /// <returns>Converted value.</returns>
        public static double StringToDouble(string real, Action<string> onError)
        {
            try
            {
                return System.Convert.ToDouble(real, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            }
            catch (Exception ex) when (ex is System.FormatException || ex is System.OverflowException)
            {
                if (ex is System.FormatException)
                {
                    // Input such as "--1.5" cannot be parsed, so it is retried once with a single
                    // leading minus. The retry cannot recurse again on the same prefix.
                    if (real.StartsWith("--", StringComparison.OrdinalIgnoreCase))
                    {
                        // Illegal real number
                        string withSingedDash = "-" + real.TrimStart(new char[] { '-' });
                        return StringToDouble(withSingedDash, onError);
                    }
                }

                // Every other failure is logged and reported through onError, and NaN is returned,
                // so callers must check for NaN.
                string msg = "Failed to convert " + real + " to double";
                Log.Error(msg, ex);
                onError(msg);
                return double.NaN;
            }
        }

        /// <summary>
        /// Converts real number to string.
        /// </summary>
        /// <param name="real">The real to convert.</param>
        /// <returns>Converted value.</returns>
        public static string RealToString(double real)
        {
            return RealToString(real, true);
        }

        /// <summary>
        /// Converts real number to string.
        /// </summary>
        /// <param name="real">The real to convert.</param>
        /// <param name="useShortFormat"><c>true</c> to use short format with 3 digits after decimal point; otherwise, <c>false</c>.</param>
        /// <returns>Converted value.</returns>
        public static string RealToString(double real, bool useShortFormat)
        {
            string format = ShortRealFormat;
            if (!useShortFormat)
                format = LongRealFormat;

            // The invariant culture keeps '.' as the decimal separator. The short format rounds to
            // three decimals and drops trailing zeros, e.g. 0.12345 gives "0.123" and 2.0 gives
            // "2". The long format keeps five decimals.
            return real.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts long to byte array.
        /// </summary>
        /// <param name="n">The long to convert.</param>
        /// <param name="bytes">The array to store result.</param>
        /// <param name="offset">The offset in the <paramref name="bytes"/> to start storing converted value.</param>
        /// <returns>Offset after last converted element.</returns>
        public static int IntegerToBytes(long n, byte[] bytes, int offset)
        {
            return IntegerToBytes(n, bytes, offset, 0);
        }

        /// <summary>
        /// Converts long to byte array.
        /// </summary>
        /// <param name="n">The long to convert.</param>
        /// <param name="bytes">The array to store result.</param>
        /// <param name="offset">The offset in the <paramref name="bytes"/> to start storing converted value.</param>
        /// <param name="minLength">The minimum length of result. If the value has less digits it will be padded with leading zeros. If the value has more digits than minimum length it will be leaved intact. Set <paramref name="minLength"/> to zero to leave value intact regardless of its length.</param>
        /// <returns>Offset after last converted element.</returns>
        public static int IntegerToBytes(long n, byte[] bytes, int offset, int minLength)
        {
            bool negative = n < 0;
            // In the default unchecked context -long.MinValue stays negative, but the cast to
            // ulong still yields its correct magnitude, 9223372036854775808.
            if (negative)
                n = -n;

            // UlongToBytes writes the digits least significant first. The sign is appended after
            // them and the whole range is then reversed, e.g. -42 with minLength 4 is written as
            // "2400-" and becomes "-0042". The buffer needs room for up to 19 digits, the padding
            // and the sign.
            int pos = UlongToBytes((ulong)n, bytes, offset, minLength);

            if (negative)
                bytes[pos++] = (byte)'-';

            // reverse array
            for (int i = offset, j = pos - 1; i < j; ++i, --j)
            {
                byte t = bytes[i];
                bytes[i] = bytes[j];
                bytes[j] = t;
            }

            return pos;
        }

        /// <summary>
        /// Converts ulong to byte array.
        /// </summary>
        /// <param name="n">The ulong to convert.</param>
        /// <param name="bytes">The array to store result.</param>
        /// <param name="offset">The offset in the <paramref name="bytes"/> to start storing converted value.</param>
        /// <param name="minLength">The minimum length of result. If the value has less digits it will be padded with leading zeros. If the value has more digits than minimum length it will be leaved intact. Set <paramref name="minLength"/> to zero to leave value intact regardless of its length.</param>
        /// <returns>Offset after last converted element.</returns>
        public static int UlongToBytes(ulong n, byte[] bytes, int offset, int minLength)
        {
            int pos = offset;
            // The do/while always emits at least one digit, so zero gives "0". Digits and padding
            // come out reversed, and callers must reverse them.
            do
            {
                bytes[pos++] = (byte)(n % 10 + '0');
                n /= 10;
            } while (n != 0);

            int len = pos - offset;
            while (len < minLength)
            {
                bytes[pos++] = (byte)'0';
                len++;
            }

            return pos;
        }

        /// <summary>
        /// Converts string to valid PDF name.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Converted result.</returns>
        public static string ToEscapeName(string value)
        {
            // It's pretty common for the "value" not have anything that should be escaped
            // in that case we can avoid extra allocations and improve overall performance
            int toEncode = value.Length;
            foreach (char ch in value)
            {
                // An escaped byte becomes '#' plus two hex digits, three characters instead of
                // one, hence +2 per byte. Characters above 255 are counted as needing escaping.
                if (ch > 255 || PDFUtils.NeedsToBeEscapedInName((byte)ch))
                    toEncode += 2;
            }

            // When nothing needs escaping, the same string instance is returned without
            // allocating.
            if (toEncode == value.Length)
                return value;

            var sb = new StringBuilder(toEncode);

            byte[] bytes = Latin1Encoding.GetBytes(value);
            for (int i = 0; i < bytes.Length; i++)
            {
                byte b = bytes[i];
                if (PDFUtils.NeedsToBeEscapedInName(b))
                {
                    sb.Append('#');
                    // The byte is written as two uppercase hex digits, e.g. 0x2F becomes "#2F".
                    sb.Append(b.ToString("X2", System.Globalization.CultureInfo.InvariantCulture));
                }
                else
                {
                    sb.Append((char)b);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Converts from ANSI to Unicode.
        /// </summary>
        /// <param name="text">The text to convert.</param>
        /// <param name="encoding">The encoding to use.</param>
        /// <returns>Converted string.</returns>
        public static string ConvertToUnicode(string text, ICharacterEncoding encoding)
        {
            // The text is encoded as Latin1 and those bytes are then decoded with the given
            // encoding.
            var bytes = Latin1Encoding.GetBytes(text);
            return encoding.GetString(bytes);
        }

        /// <summary>
        /// Encodes date/time to be used in metadata.
        /// </summary>
        /// <param name="time">The date/time to encode.</param>
        /// <returns>Encoded string.</returns>
        public static string EncodeTimeForMetadata(System.DateTime time)
        {
            System.TimeSpan offset = System.TimeZone.CurrentTimeZone.GetUtcOffset(time);
            string sign = "-";
            if (offset.Hours >= 0)
                sign = "+";

            return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "{0:yyyy-MM-ddTHH:mm:ss}{1}{2}:{3}", time, sign,
                System.Math.Abs(offset.Hours).ToString("00", System.Globalization.CultureInfo.InvariantCulture),
                System.Math.Abs(offset.Minutes).ToString("00", System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Decodes the date/time in PDF metadata format.
        /// </summary>
        /// <param name="W3CDateTimeString">String containing the date/time value to convert.</param>
        /// <returns>The <see cref="System.DateTime"/> object for <paramref name="W3CDateTimeString"/> or a null reference if conversion failed.</returns>
        public static System.DateTime? DecodeMetadataTime(string W3CDateTimeString)
        {
            // Accepted forms are year, year-month, year-month-day, or a full date with
            // hh:mm[:ss[.fraction]]. The time form must end in 'Z' or a ±hh:mm offset. Anything
            // else returns null.
            Regex r = new Regex(@"^(?<year>\d\d\d\d)(-(?<month>\d\d)(-(?<day>\d\d)(T(?<hour>\d\d):(?<min>\d\d)(:(?<sec>\d\d)(?<ms>\.\d+)?)?(?<ofs>(Z|[+\-]\d\d:\d\d)))?)?)?$");
            Match m = r.Match(W3CDateTimeString);
            if (!m.Success)
                return null;

            int year = int.Parse(m.Groups["year"].Value, System.Globalization.CultureInfo.InvariantCulture);
            int month = m.Groups["month"].Success ? int.Parse(m.Groups["month"].Value, System.Globalization.CultureInfo.InvariantCulture) : 1;
            int day = m.Groups["day"].Success ? int.Parse(m.Groups["day"].Value, System.Globalization.CultureInfo.InvariantCulture) : 1;
            int hour = m.Groups["hour"].Success ? int.Parse(m.Groups["hour"].Value, System.Globalization.CultureInfo.InvariantCulture) : 0;
            int minute = m.Groups["min"].Success ? int.Parse(m.Groups["min"].Value, System.Globalization.CultureInfo.InvariantCulture) : 0;
            int second = m.Groups["sec"].Success ? int.Parse(m.Groups["sec"].Value, System.Globalization.CultureInfo.InvariantCulture) : 0;
            // The fraction is read as seconds and turned into milliseconds, e.g. ".5" gives 500.
            int ms = m.Groups["ms"].Success ? (int)System.Math.Round(1000 * double.Parse(m.Groups["ms"].Value, System.Globalization.CultureInfo.InvariantCulture)) : 0;

            // Hour 24 is mapped to 0 of the same day.
            if (hour == 24)
                hour = 0;

            System.TimeSpan offset = System.TimeSpan.Zero;
            if (m.Groups["ofs"].Success)
                offset = parseW3COffset(m.Groups["ofs"].Value);

            // Out-of-range fields such as month 13 make this constructor throw
            // ArgumentOutOfRangeException, which is not caught here.
            System.DateTime utcTime = new System.DateTime(year, month, day, hour, minute, second, ms, System.DateTimeKind.Utc);
            // Subtracting the offset turns local time into UTC, e.g. 10:00+02:00 becomes 08:00Z. A
            // negative offset such as -05:00 is added instead.
            System.DateTime res = utcTime.AddHours(-offset.Hours);
            res = res.AddMinutes(-offset.Minutes);
            utcTime = res.AddSeconds(-offset.Seconds);
            
            return utcTime;
        }

        /// <summary>
        /// Encodes date/time to be used in metadata.
        /// </summary>
        /// <param name="time">The date/time to encode.</param>
        /// <returns>Encoded string.</returns>
        public static string EncodeTimeForInfo(System.DateTime time)
        {
            System.TimeSpan offset = System.TimeZone.CurrentTimeZone.GetUtcOffset(time);
            string sign = "-";
            if (offset.Hours >= 0)
                sign = "+";

            // This writes the PDF date form "D:YYYYMMDDHHmmSS" plus a zone such as "+05'30'". The
            // offset comes from the local time zone.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "D:{0:yyyyMMddHHmmss}{1}{2}'{3}'", time, sign,
                System.Math.Abs(offset.Hours).ToString("00", System.Globalization.CultureInfo.InvariantCulture),
                System.Math.Abs(offset.Minutes).ToString("00", System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Decodes PDF metadata date/time.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns>Decoded value.</returns>
        public static System.DateTime DecodeInfoTime(string time)
        {
            if (time.StartsWith("D:", System.StringComparison.Ordinal))
                time = time.Substring(2);

            int year;
            if (!int.TryParse(time.Substring(0, 4), out year))
                return System.DateTime.MinValue;

            // A failed TryParse sets its field to zero, so a non-numeric month or day makes the
            // constructor below throw, and MinValue is returned.
            int month = 1, day = 1, hour = 0, minute = 0, second = 0;
            if (time.Length >= 6)
            {
                int.TryParse(time.Substring(4, 2), out month);
                if (time.Length >= 8)
                {
                    int.TryParse(time.Substring(6, 2), out day);
                    if (time.Length >= 10)
                    {
                        int.TryParse(time.Substring(8, 2), out hour);
                        if (time.Length >= 12)
                        {
                            int.TryParse(time.Substring(10, 2), out minute);
                            if (time.Length >= 14)
                                int.TryParse(time.Substring(12, 2), out second);
                        }
                    }
                }
            }

            System.DateTime res;
            try
            {
                // In rare cases the "time" contains invalid data (e.g. minute = 60)
                // In such cases our parser cannot be sure about the date that the "time" means. Our best guess is that it's UTC date.
                res = new System.DateTime(year, month, day, hour, minute, second, System.DateTimeKind.Utc);
            }
            catch (Exception ex) when (ex is System.ArgumentOutOfRangeException || ex is System.ArgumentException)
            {
                // Hard to say about the real reason when the "new DateTime()" throws.
                // Both exception would be handled.
                Log.Warn("Failed to parse date/time", time);
                return System.DateTime.MinValue;
            }

            if (time.Length < 15)
                return res;

            // Layout after "D:" is YYYYMMDDHHmmSS followed by the zone at index 14, offset hours
            // at 15-16 and offset minutes at 18-19, with the apostrophe at 17 skipped.
            char zone = time[14];
            if (zone == 'Z')
                return res; // time is in UTC

            int offsetHour = 0;
            int offsetMinute = 0;
            if (time.Length >= 17)
            {
                int.TryParse(time.Substring(15, 2), out offsetHour);
                if (time.Length >= 20)
                    int.TryParse(time.Substring(18, 2), out offsetMinute);
            }

            System.TimeSpan offset = new System.TimeSpan(offsetHour, offsetMinute, 0);
            // The offset is local minus UTC, so a '-' zone adds it and a '+' zone subtracts it,
            // e.g. +05'30' subtracts 5 hours 30 minutes. Any other zone character leaves the value
            // as is.
            if (zone == '-')
                res += offset;
            else if (zone == '+' && res != System.DateTime.MinValue)
                res -= offset;

            return res;
        }

        /// <summary>
        /// Replaces octals and removes unnecessary backslashes.
        /// </summary>
        /// <param name="bytes">The source byte array.</param>
        /// <returns>Processed byte array.</returns>
        public static byte[] ReplaceOctalsAndUnescape(byte[] bytes)
        {
            // Every escape consumes at least two input bytes and writes at most one, so the output
            // never outgrows the input; the buffer is trimmed to the bytes written at the end.
            byte[] bytesNew = new byte[bytes.Length];
            int i = 0;

            long max1 = bytes.Length - 1;
            long max = bytes.Length;

            long pos = 0;
            // pos1 always stays equal to pos + 1, so every change to pos is repeated on pos1.
            long pos1 = pos + 1;

            for (;;)
            {
                for (; pos < max; pos++, pos1++)
                {
                    if (bytes[pos] == '\x5C')
                        break;

                    bytesNew[i++] = bytes[pos];
                }

                if (pos == max)
                    break;

                if (pos < max1)
                {
                    char b = (char)bytes[pos1];
                    // char.IsDigit also accepts '8' and '9'. Convert.ToInt32 with base 8 then
                    // throws FormatException, which is caught, so only the backslash is dropped
                    // and the digits are copied as plain bytes on the next pass, e.g. "\9" becomes
                    // "9".
                    if (char.IsDigit(b))                    // Process ddd (OCTAL) sequence
                    {
                        // While string for Octal input is '\ddd' we ignore last invalid 'd'
                        int n = 1;

                        // At most three octal digits are taken and the run stops at the first
                        // non-digit, so "\101" becomes 65 ('A') and "\1234" becomes 'S' followed
                        // by '4'.
                        long max2 = System.Math.Min(max, pos1 + 3);
                        System.Text.StringBuilder number = new System.Text.StringBuilder(3);
                        number.Append((char)bytes[pos1]);
                        for (long pos2 = pos1 + 1; pos2 < max2; pos2++)
                        {
                            char digit = (char)bytes[pos2];
                            if (!char.IsDigit(digit))
                                break;

                            number.Append(digit);
                            n++;
                        }
                        
                        try
                        {
                            string str = number.ToString();
                            char value = (char)System.Convert.ToInt32(str, 8);
                            // Only the low eight bits are kept, so "\777" (511) is stored as 0xFF.
                            bytesNew[i++] = (byte)value;
                            // This skips the digits; the shared step at the end of the loop then
                            // skips the backslash, n + 1 bytes in all.
                            pos += n;
                            pos1 += n;
                        }
                        catch(Exception ex)
                        {
                            if (ex is System.FormatException || ex is System.OverflowException)
                            {
                                // leave char intact
                            }
                            else
                                throw;
                        }
                    }
                    else if (b == '\xD')                    // Ignore '\' EOL but remember about mixed EOLs
                    {
                        // A backslash before CR or CRLF is a line continuation, so both the
                        // backslash and the line break are dropped.
                        byte nextCh = 0;
                        if (pos1 < max1)
                            nextCh = bytes[pos1 + 1];

                        if (nextCh == '\xA')
                        {
                            pos += 2;
                            pos1 += 2;
                        }
                        else
                        {
                            pos += 1;
                            pos1 += 1;
                        }
                    }
                    else
                    {
                        // n, r, t, b and f map to control bytes. Any other escaped byte, including
                        // '(', ')' and '\', is written without its backslash.
                        if (b == 'n')
                            bytesNew[i++] = (byte)'\x0A';
                        else if (b == 'r')
                            bytesNew[i++] = (byte)'\x0D';
                        else if (b == 't')
                            bytesNew[i++] = (byte)'\x09';
                        else if (b == 'b')
                            bytesNew[i++] = (byte)'\x08';
                        else if (b == 'f')
                            bytesNew[i++] = (byte)'\x0C';
                        else
                            bytesNew[i++] = (byte)b;

                        pos += 1;
                        pos1 += 1;
                    }
                }

                // This step always skips the backslash. A backslash that is the last byte is
                // therefore dropped.
                pos += 1;
                pos1 += 1;
            }

            byte[] newRes = new byte[i];
            System.Buffer.BlockCopy(bytesNew, 0, newRes, 0, i);

            return newRes;
        }

        /// <summary>
        /// Converts byte array to string.
        /// </summary>
        /// <param name="array">The array to convert.</param>
        /// <returns>String representation of <paramref name="array"/>.</returns>
        public static string ByteArrayToHex(byte[] array)
        {
            return new string(ByteArrayToHexChars(array));
        }

        /// <summary>
        /// Converts byte array to char array.
        /// </summary>
        /// <param name="array">The source array.</param>
        /// <returns>Converted array.</returns>
        public static char[] ByteArrayToHexChars(byte[] array)
        {
            char[] chars = new char[array.Length * 2];

            for (int i = 0; i < array.Length; i++)
            {
                byte value = (byte)(array[i] >> 4);
                // 55 + 10 is 'A' and 48 is '0', so nibbles become uppercase hex digits, e.g. 0x3C
                // gives "3C".
                chars[i * 2] = (char)(value > 9 ? value + 55 : value + 48);
                value = (byte)(array[i] & 0x0F);
                chars[i * 2 + 1] = (char)(value > 9 ? value + 55 : value + 48);
            }

            return chars;
        }

        /// <summary>
        /// Converts byte array to byte array where each byte is readable character.
        /// </summary>
        /// <param name="array">The source array.</param>
        /// <returns>Converted array.</returns>
        public static byte[] ByteArrayToHexBytes(byte[] array)
        {
            byte[] bytesNew = new byte[array.Length * 2];

            for (int i = 0; i < array.Length; i++)
            {
                byte value = (byte)(array[i] >> 4);
                bytesNew[i * 2] = (byte)(value > 9 ? value + 55 : value + 48);
                value = (byte)(array[i] & 0x0F);
                bytesNew[i * 2 + 1] = (byte)(value > 9 ? value + 55 : value + 48);
            }

            return bytesNew;
        }

        /// <summary>
        /// Converts byte array to single byte..
        /// </summary>
        /// <param name="hexBytes">The array to convert.</param>
        /// <returns>Array.</returns>
        public static byte[] HexBytesToBytes(byte[] hexBytes)
        {
            int max = hexBytes.Length;
            int length = max / 2;
            bool haveTail = (hexBytes.Length % 2 != 0);
            if(haveTail)
              ++length;
            var bytesNew = new byte[length];

            int j = 0;
            int i = 0;
            while (i < max)
            {
                char b; 
                do
                {
                    // Whitespace between digits is skipped, so "4 1" gives 0x41.
                    b = (char)hexBytes[i++];
                }
                while (i < max && PdfParserImpl.IsWhitespace((byte)b));

                // Only whitespace was left, so there is no further digit to decode.
                if (PdfParserImpl.IsWhitespace((byte)b))
                    break;
                char a;
                // An odd final digit is padded with '0', so "ABC" gives 0xAB, 0xC0.
                if (i == max)
                    a = '0';
                else
                {
                    do
                    {
                        a = (char)hexBytes[i++];
                    }
                    while (i < max && PdfParserImpl.IsWhitespace((byte)a));

                    if (PdfParserImpl.IsWhitespace((byte)a))
                        a = '0';
                }

                // Each pair of hex digits becomes one byte, high digit first. Characters that are
                // not hex digits count as 0.
                bytesNew[j++] = (byte)((((b >= '0' && b <= '9') ? b - '0' :
                                          ((b >= 'a' && b <= 'f') ? b - 'a' + 10 :
                                           ((b >= 'A' && b <= 'F') ? b - 'A' + 10 : 0))) << 4) |
                                        ((a >= '0' && a <= '9') ? a - '0' :
                                          ((a >= 'a' && a <= 'f') ? a - 'a' + 10 :
                                          ((a >= 'A' && a <= 'F') ? a - 'A' + 10 : 0))));
            }

            // The output was sized for input without whitespace. Skipped whitespace leaves fewer
            // bytes, so the result is trimmed.
            if (j < bytesNew.Length)
            {
                byte[] newBytes = new byte[j];
                System.Buffer.BlockCopy(bytesNew, 0, newBytes, 0, j);
                return newBytes;
            }

            return bytesNew;
        }

        /// <summary>
        /// Converts array of objects to string.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <returns>String representation of <paramref name="values"/>.</returns>
        public static string ToString(double[] values)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < values.Length; i++)
            {
                if (i != 0)
                    sb.Append(", ");

                // StringBuilder.Append(double) formats with the current culture, so the decimal
                // separator may differ from RealToString.
                sb.Append(values[i]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Combines several byte arrays in a single one.
        /// </summary>
        /// <param name="bytes">Arrays to combine.</param>
        /// <returns>Combined array.</returns>
        public static byte[] Concat(params byte[][] bytes)
        {
            // compute final lentgh
            int length = 0;
            foreach (byte[] ba in bytes)
            {
                // Null entries are skipped. With no arguments, or only nulls, the result is an
                // empty array.
                if (null != ba)
                    length += ba.Length;
            }

            // create combined byte array
            byte[] res = new byte[length];

            // fill combined array with data
            int index = 0;
            foreach (byte[] ba in bytes)
            {
                if (null != ba)
                {
                    System.Buffer.BlockCopy(ba, 0, res, index, ba.Length);
                    index += ba.Length;
                }
            }

            return res;
        }

        private static bool allCodesLessEqualThan(int code, string text)
        {
            // An empty string has no code above the limit, so it yields true.
            foreach (char ch in text)
            {
                if (ch > code)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Parses time zone of format specified in W3C document note "Date and Time Formats".
        /// </summary>
        /// <param name="s">String containing a time zone offset of the form "Z", "+hh" or "+hh:mm", or "-hh" or "-hh:mm".</param>
        /// <returns>A <see cref="System.TimeSpan"/>.</returns>
        private static System.TimeSpan parseW3COffset(string s)
        {
            if (string.IsNullOrEmpty(s) || s == "Z")
                return System.TimeSpan.Zero;
            else if (s[0] == '+')
                return parse(s.Substring(1));

            return parse(s);
        }

        /// <summary>
        /// Parses time span to a value of the form [day][:hh]:mm:ss[.nnn].
        /// </summary>
        /// <param name="s">String containing a time interval.</param>
        /// <returns>A <see cref="System.TimeSpan"/>.</returns>
        private static System.TimeSpan parse(string s)
        {
            return System.TimeSpan.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
