using System;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// The exception thrown when text cannot be shown with the chosen font.
    /// </summary>
    public partial class CannotShowTextException : PdfException
    {
        public CannotShowTextException()
        {
        }

        public CannotShowTextException(string message)
            : base(message)
        {
        }

        public CannotShowTextException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
