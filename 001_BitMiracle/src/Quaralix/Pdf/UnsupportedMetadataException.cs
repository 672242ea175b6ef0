using System;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// The exception thrown when metadata is stored in a form the library does not support.
    /// </summary>
    public partial class UnsupportedMetadataException : PdfException
    {
        public UnsupportedMetadataException()
        {
        }

        public UnsupportedMetadataException(string message)
            : base(message)
        {
        }

        public UnsupportedMetadataException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
