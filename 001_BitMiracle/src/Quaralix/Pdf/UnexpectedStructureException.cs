using System;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// The exception thrown when a document does not have the structure the PDF format requires.
    /// </summary>
    public partial class UnexpectedStructureException : PdfException
    {
        public UnexpectedStructureException()
        {
        }

        public UnexpectedStructureException(string message)
            : base(message)
        {
        }

        public UnexpectedStructureException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
