using System;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// The exception thrown when a font is invalid or of a kind the library does not support.
    /// </summary>
    public partial class UnsupportedFontException : PdfException
    {
        public UnsupportedFontException()
        {
        }

        public UnsupportedFontException(string message)
            : base(message)
        {
        }

        public UnsupportedFontException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
