using System;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// The exception thrown when the library cannot complete an operation on a document.
    /// </summary>
    public partial class PdfException : Exception
    {
        public PdfException()
        {
        }

        public PdfException(string message)
            : base(message)
        {
        }

        public PdfException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
