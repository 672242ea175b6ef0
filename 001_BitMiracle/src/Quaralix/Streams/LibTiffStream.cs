/*
 * Adapts a .NET stream to LibTiff's TiffStream callbacks; the inner stream can be swapped, or the
 * adapter switched off through Disabled. While it is switched off or has no stream, reads and size
 * report -1, writes are dropped and seeks return the requested offset.
 */
using System.IO;

using BitMiracle.LibTiff.Classic;

namespace BitMiracle.Quaralix.Streams
{
    internal class LibTiffStream : TiffStream
    {
        private bool m_disabled;
        private Stream m_stream;

        public bool Disabled
        {
            get { return m_disabled; }
            set { m_disabled = value; }
        }

        public Stream InnerStream
        {
            get { return m_stream; }
            set { m_stream = value; }
        }

        public override int Read(object clientData, byte[] buffer, int offset, int count)
        {
            // clientData is ignored; the adapter works only on InnerStream.
            if (!m_disabled && m_stream != null)
                return m_stream.Read(buffer, offset, count);

            return -1;
        }

        public override void Write(object clientData, byte[] buffer, int offset, int count)
        {
            if (!m_disabled && m_stream != null)
                m_stream.Write(buffer, offset, count);
        }

        public override long Seek(object clientData, long offset, SeekOrigin origin)
        {
            if (!m_disabled && m_stream != null)
                return m_stream.Seek(offset, origin);

            return offset;
        }

        /// <summary>
        /// Closing does nothing, so the inner stream's lifetime stays with whoever set InnerStream.
        /// </summary>
        public override void Close(object clientData)
        {
        }

        public override long Size(object clientData)
        {
            if (!m_disabled && m_stream != null)
                return m_stream.Length;

            return -1;
        }
    }
}
