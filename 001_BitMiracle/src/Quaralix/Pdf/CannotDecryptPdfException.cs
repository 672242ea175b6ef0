using System;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// The exception thrown when an encrypted document cannot be decrypted.
    /// </summary>
    public partial class CannotDecryptPdfException : PdfException
    {
        public CannotDecryptPdfException()
        {
        }

        public CannotDecryptPdfException(string message)
            : base(message)
        {
        }

        public CannotDecryptPdfException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
