using System;
using System.IO;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// Supplies the memory streams that a document uses for stream data, and takes them back
    /// when the document no longer needs them. Implement it to pool or limit those streams.
    /// </summary>
    public partial interface IPdfStreamProvider : IDisposable
    {
        /// <summary>
        /// Returns an empty, writable and seekable memory stream.
        /// </summary>
        /// <param name="capacity">The number of bytes the stream is expected to hold.</param>
        MemoryStream GetStream(int capacity);

        /// <summary>
        /// Takes back a stream that <see cref="GetStream"/> returned; it is no longer used.
        /// </summary>
        void ReleaseStream(MemoryStream stream);
    }
}
