using System;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// The exception thrown when an image is invalid or of a kind the library does not support.
    /// </summary>
    public partial class UnsupportedImageException : PdfException
    {
        public UnsupportedImageException()
        {
        }

        public UnsupportedImageException(string message)
            : base(message)
        {
        }

        public UnsupportedImageException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
