using System.IO;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    /// <summary>
    /// The default stream provider: a new memory stream for each request.
    /// </summary>
    internal sealed partial class MemoryStreamProvider : IPdfStreamProvider
    {
        public MemoryStream GetStream(int capacity)
        {
            return new MemoryStream(capacity);
        }

        public void ReleaseStream(MemoryStream stream)
        {
            if (stream != null)
                stream.Dispose();
        }

        public void Dispose()
        {
        }
    }
}
