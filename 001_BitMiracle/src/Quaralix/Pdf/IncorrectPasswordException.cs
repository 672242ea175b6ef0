using System;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// The exception thrown when the password given for an encrypted document is wrong or missing.
    /// </summary>
    public partial class IncorrectPasswordException : PdfException
    {
        public IncorrectPasswordException()
        {
        }

        public IncorrectPasswordException(string message)
            : base(message)
        {
        }

        public IncorrectPasswordException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
