using System;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// The exception thrown when an FDF document cannot be parsed.
    /// </summary>
    public partial class CannotParseFdfException : PdfException
    {
        public CannotParseFdfException()
        {
        }

        public CannotParseFdfException(string message)
            : base(message)
        {
        }

        public CannotParseFdfException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
