using System.Security.Cryptography;

using BitMiracle.Quaralix.Pdf.Internal.Core;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    /// <summary>
    /// Name escaping and small digests.
    /// </summary>
    internal static partial class PDFUtils
    {
        /// <summary>
        /// A byte of a name is written as #xx when it is outside the printable range 0x21..0x7E,
        /// is a delimiter, or is the number sign itself.
        /// </summary>
        public static bool NeedsToBeEscapedInName(byte b)
        {
            if (b < 0x21 || b > 0x7E)
                return true;

            return b == (byte)'#' || PdfParserImpl.IsDelimiter(b);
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
