// Stand-in for the TIFF library's TiffStream (namespace BitMiracle.LibTiff.Classic): the data source
// and sink a Tiff reads and writes through. Tiff.ClientOpen hands these five calls to libtiff as
// its client read, write, seek, close and size procedures.
using System.IO;

namespace BitMiracle.LibTiff.Classic
{
    public abstract class TiffStream
    {
        /// <summary>
        /// Reads up to <paramref name="count"/> bytes; returns the number read, 0 at the end, or -1
        /// on failure.
        /// </summary>
        public abstract int Read(object clientData, byte[] buffer, int offset, int count);

        public abstract void Write(object clientData, byte[] buffer, int offset, int count);

        /// <summary>
        /// Moves the position and returns the new position, or -1 on failure.
        /// </summary>
        public abstract long Seek(object clientData, long offset, SeekOrigin origin);

        public abstract void Close(object clientData);

        public abstract long Size(object clientData);
    }
}
