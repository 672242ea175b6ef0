using System.Security.Cryptography;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    /// <summary>
    /// Character classes of the PDF syntax and small digests.
    /// </summary>
    internal static partial class PDFUtils
    {
        /// <summary>
        /// NUL, tab, line feed, form feed, carriage return and space.
        /// </summary>
        public static bool IsWhiteSpace(byte b)
        {
            return b == 0x00 || b == 0x09 || b == 0x0A || b == 0x0C || b == 0x0D || b == 0x20;
        }

        /// <summary>
        /// ( ) &lt; &gt; [ ] { } / %
        /// </summary>
        public static bool IsDelimiter(byte b)
        {
            switch (b)
            {
                case (byte)'(':
                case (byte)')':
                case (byte)'<':
                case (byte)'>':
                case (byte)'[':
                case (byte)']':
                case (byte)'{':
                case (byte)'}':
                case (byte)'/':
                case (byte)'%':
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A byte of a name is written as #xx when it is outside the printable range 0x21..0x7E,
        /// is a delimiter, or is the number sign itself.
        /// </summary>
        public static bool NeedsToBeEscapedInName(byte b)
        {
            if (b < 0x21 || b > 0x7E)
                return true;

            return b == (byte)'#' || IsDelimiter(b);
        }

        /// <summary>
        /// The 16-byte MD5 digest of the data.
        /// </summary>
        public static byte[] MD5HashRaw(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
                return md5.ComputeHash(data);
        }
    }
}
