using BitMiracle.LibTiff.Classic;
using System.IO;

namespace BitMiracle.Quaralix.Pdf.Internal.Images.TiffRelated
{
    /// <summary>
    /// We use our own implementation here. It is needed because original TiffFileStream closes
    /// the underlying stream.
    /// </summary>
    /// <remarks>
    /// Based on TiffFileStream from libtiffdotnet.
    /// </remarks>
    internal class TiffAlwaysOpenStream : TiffStream
    {
        private Stream m_stream;

        /// <summary>
        /// The wrapped stream is not owned: Close does nothing, so the caller must dispose it and
        /// can still read it after the TIFF is closed.
        /// </summary>
        public TiffAlwaysOpenStream(Stream stream)
        {
            m_stream = stream;
        }

        public override int Read(object clientData, byte[] buffer, int offset, int count)
        {
            return m_stream.Read(buffer, offset, count);
        }

        public override void Write(object clientData, byte[] buffer, int offset, int count)
        {
            m_stream.Write(buffer, offset, count);
        }

        public override long Seek(object clientData, long offset, SeekOrigin origin)
        {
            // An offset of -1 is answered with -1, and the underlying stream is not moved.
            if (offset == -1)
            {
                return -1;
            }

            return m_stream.Seek(offset, origin);
        }

        /// <summary>
        /// Left empty so that disposing the Tiff keeps the caller's stream open.
        /// </summary>
        public override void Close(object clientData)
        {
        }

        public override long Size(object clientData)
        {
            return m_stream.Length;
        }
    }
}
