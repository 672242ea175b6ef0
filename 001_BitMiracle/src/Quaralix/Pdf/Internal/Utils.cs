using System;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Core;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    /// <summary>
    /// Byte and number comparisons and searches shared by the reader, the writer and the image
    /// code.
    /// </summary>
    internal static partial class Utils
    {
        /// <summary>
        /// The tolerance used by <see cref="AreNumbersEqual(double, double)"/>.
        /// </summary>
        public const double Epsilon = 1e-10;

        /// <summary>
        /// The comment written after the header line. Its bytes above 127 tell file transfer
        /// programs that the file holds binary data.
        /// </summary>
        private static readonly byte[] BinaryMarker = new byte[] { (byte)'%', 0xE2, 0xE3, 0xCF, 0xD3, (byte)'\n' };

        /// <summary>
        /// Returns true when the bytes of <paramref name="first"/> from <paramref name="firstOffset"/>
        /// to its end are the same as those of <paramref name="second"/> from
        /// <paramref name="secondOffset"/> to its end (so both tails have the same length).
        /// </summary>
        public static bool AreEqual(byte[] first, int firstOffset, byte[] second, int secondOffset)
        {
            if (first == null || second == null)
                return first == second;

            int count = first.Length - firstOffset;
            if (count != second.Length - secondOffset)
                return false;

            for (int i = 0; i < count; i++)
            {
                if (first[firstOffset + i] != second[secondOffset + i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when both arrays hold exactly the same values (both null counts as equal).
        /// </summary>
        public static bool AreEqual(double[] first, double[] second)
        {
            if (first == null || second == null)
                return first == second;

            if (first.Length != second.Length)
                return false;

            for (int i = 0; i < first.Length; i++)
            {
                if (first[i] != second[i])
                    return false;
            }

            return true;
        }

        public static bool AreNumbersEqual(double first, double second)
        {
            return AreNumbersEqual(first, second, Epsilon);
        }

        public static bool AreNumbersEqual(double first, double second, double epsilon)
        {
            return Math.Abs(first - second) <= epsilon;
        }

        /// <summary>
        /// Returns true when the first <paramref name="count"/> bytes of both arrays are equal.
        /// An array shorter than <paramref name="count"/> never matches.
        /// </summary>
        public static bool ArePartiallyEqual(byte[] first, byte[] second, int count)
        {
            if (first == null || second == null)
                return false;

            if (first.Length < count || second.Length < count)
                return false;

            for (int i = 0; i < count; i++)
            {
                if (first[i] != second[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when the token of <paramref name="length"/> bytes at the start of
        /// <paramref name="buffer"/> is exactly <paramref name="word"/>.
        /// </summary>
        public static bool StartsWith(byte[] buffer, byte[] word, int length)
        {
            return length == word.Length && ArePartiallyEqual(buffer, word, length);
        }

        /// <summary>
        /// Finds <paramref name="pattern"/> in <paramref name="buffer"/>. A forward search starts at
        /// <paramref name="start"/> and returns the first match; a backward search returns the last
        /// match that begins before <paramref name="start"/>. Returns -1 when there is none.
        /// </summary>
        public static int IndexOf(byte[] buffer, byte[] pattern, int start, bool backward)
        {
            int last = buffer.Length - pattern.Length;
            if (backward)
            {
                for (int i = Math.Min(start - 1, last); i >= 0; i--)
                {
                    if (matchesAt(buffer, pattern, i))
                        return i;
                }
            }
            else
            {
                for (int i = Math.Max(start, 0); i <= last; i++)
                {
                    if (matchesAt(buffer, pattern, i))
                        return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Like a forward <see cref="IndexOf"/>, but a match counts only where the word ends: the
        /// byte after it (when present) must be white-space or a delimiter. The byte before it is
        /// not checked, because some writers put a keyword such as "endstream" right after binary
        /// data without a line break.
        /// </summary>
        public static int IndexOfWord(byte[] buffer, byte[] word, int start)
        {
            int position = start;
            while (true)
            {
                int found = IndexOf(buffer, word, position, false);
                if (found < 0)
                    return -1;

                int after = found + word.Length;
                if (after >= buffer.Length || !PdfParserImpl.IsRegular(buffer[after]))
                    return found;

                position = found + 1;
            }
        }

        /// <summary>
        /// Shifts right as an unsigned value, so the sign bit is not spread.
        /// </summary>
        public static int UShiftRight(int value, int bits)
        {
            return (int)((uint)value >> bits);
        }

        /// <summary>
        /// Writes the header line (e.g. "%PDF-1.7") and the binary marker comment.
        /// </summary>
        public static void WriteDocumentHeader(string headerTag, Stream stream)
        {
            byte[] header = StringUtils.Latin1Encoding.GetBytes(headerTag + "\n");
            stream.Write(header, 0, header.Length);
            stream.Write(BinaryMarker, 0, BinaryMarker.Length);
        }

        /// <summary>
        /// The module name given with the messages reported to the TIFF library.
        /// </summary>
        public static string getLibraryTagString()
        {
            return "BitMiracle.Quaralix.Pdf";
        }

        private static bool matchesAt(byte[] buffer, byte[] pattern, int position)
        {
            for (int j = 0; j < pattern.Length; j++)
            {
                if (buffer[position + j] != pattern[j])
                    return false;
            }

            return true;
        }
    }
}
