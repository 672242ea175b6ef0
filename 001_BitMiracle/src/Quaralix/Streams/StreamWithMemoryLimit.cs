/*
 * Acts as a single read/write stream that keeps its data in a MemoryStream from the get delegate
 * until a write would pass the memory limit, then moves the data to a temporary file and carries
 * on there. m_capacity doubles as the mode: a positive limit means memory-backed and checked on
 * every write, zero means file-backed with no checks. All stream reads, writes, seeks and
 * properties throw InvalidOperationException once disposed, and disposal hands the memory stream
 * back through the dispose delegate, closes the file and deletes the temporary file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal;

namespace BitMiracle.Quaralix.Streams
{
    internal class StreamWithMemoryLimit : Stream
    {
        public delegate MemoryStream GetMemoryStream(int capacity);

        public delegate void DisposeMemoryStream(MemoryStream stream);

        public const int OneMegabyte = 1024 * 1024;

        private const string AlreadyDisposed = "Stream is already disposed";

        private static readonly LogWrapper Log = new LogWrapper("StreamWithMemoryLimit");

        private bool m_alreadyDisposed;

        private GetMemoryStream m_get;
        private DisposeMemoryStream m_dispose;
        private Stream m_stream;
        private MemoryStream m_memoryStream;
        /// <summary>
        /// The byte limit while memory-backed; zero once the data lives in a file, which turns off
        /// the spill check in Write and WriteByte.
        /// </summary>
        private int m_capacity;
        private string m_tempFile;

        public StreamWithMemoryLimit(GetMemoryStream get, DisposeMemoryStream dispose, int memoryLimit, int initialCapacity)
        {
            m_get = get;
            m_dispose = dispose;

            // When the expected size already exceeds the limit, no MemoryStream is requested and
            // the data goes straight to a temporary file.
            if (initialCapacity <= memoryLimit)
            {
                m_memoryStream = m_get(initialCapacity);
                m_stream = m_memoryStream;
                m_capacity = memoryLimit;
            }
            else
            {
                try
                {
                    m_tempFile = Path.GetTempFileName();
                    m_stream = new FileStream(m_tempFile, FileMode.Create);
                    m_capacity = 0;
                }
                catch (Exception exc)
                {
                    // On failure the half-made file stream and temporary file are cleaned up, the
                    // error is logged, and the exception is rethrown to the caller.
                    if (m_stream != null)
                        m_stream.Dispose();

                    Log.Error("Failed to create temporary file stream", exc);
                    deleteTempFile();
                    throw;
                }
            }
        }

        public override long Length
        {
            get
            {
                if (m_alreadyDisposed)
                    throw new InvalidOperationException(AlreadyDisposed);

                return m_stream.Length;
            }
        }

        public override long Position
        {
            get
            {
                if (m_alreadyDisposed)
                    throw new InvalidOperationException(AlreadyDisposed);

                return m_stream.Position;
            }

            set
            {
                if (m_alreadyDisposed)
                    throw new InvalidOperationException(AlreadyDisposed);

                m_stream.Position = value;
            }
        }

        public override bool CanRead
        {
            get
            {
                if (m_alreadyDisposed)
                    throw new InvalidOperationException(AlreadyDisposed);

                return m_stream.CanRead;
            }
        }

        public override bool CanSeek
        {
            get
            {
                if (m_alreadyDisposed)
                    throw new InvalidOperationException(AlreadyDisposed);

                return m_stream.CanSeek;
            }
        }

        public override bool CanWrite
        {
            get
            {
                if (m_alreadyDisposed)
                    throw new InvalidOperationException(AlreadyDisposed);

                return m_stream.CanWrite;
            }
        }

        public override void Flush()
        {
            if (m_alreadyDisposed)
                throw new InvalidOperationException(AlreadyDisposed);

            m_stream.Flush();
        }

        public override void SetLength(long value)
        {
            if (m_alreadyDisposed)
                throw new InvalidOperationException(AlreadyDisposed);

            m_stream.SetLength(value);
        }

        public override long Seek(long offset, SeekOrigin loc)
        {
            if (m_alreadyDisposed)
                throw new InvalidOperationException(AlreadyDisposed);

            return m_stream.Seek(offset, loc);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (m_alreadyDisposed)
                throw new InvalidOperationException(AlreadyDisposed);

            return m_stream.Read(buffer, offset, count);
        }

        public override int ReadByte()
        {
            if (m_alreadyDisposed)
                throw new InvalidOperationException(AlreadyDisposed);

            return m_stream.ReadByte();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (m_alreadyDisposed)
                throw new InvalidOperationException(AlreadyDisposed);

            // Only a memory-backed stream checks whether this write must first move the data to a
            // file.
            if (m_capacity > 0)
                prepareToWriteBytes(count);

            m_stream.Write(buffer, offset, count);
        }

        public override void WriteByte(byte value)
        {
            if (m_alreadyDisposed)
                throw new InvalidOperationException(AlreadyDisposed);

            if (m_capacity > 0)
                prepareToWriteBytes(1);

            m_stream.WriteByte(value);
        }

        /// <summary>
        /// Returns a <see cref="String"/> that represents the current <see cref="StreamWithMemoryLimit"/>.
        /// </summary>
        public override string ToString()
        {
            List<string> info = new List<string>();

            if (m_alreadyDisposed)
                info.Add("Disposed");

            // The limit is shown only while memory-backed, and the file name only while a
            // temporary file exists.
            if (m_capacity != 0)
                info.Add(String.Format(CultureInfo.InvariantCulture, "Limit = {0}", m_capacity));

            if (m_tempFile != null)
                info.Add(String.Format(CultureInfo.InvariantCulture, "File = {0}", Path.GetFileName(m_tempFile)));

            return String.Join(",", info.ToArray());
        }

        protected override void Dispose(bool disposing)
        {
            // The flag makes any Dispose call after the first return right after the base call.
            base.Dispose(disposing);
            if (m_alreadyDisposed)
                return;

            if (m_stream != null)
            {
                // Goes through disposeStream so a memory stream returns to its owner through the
                // dispose delegate instead of being disposed here.
                disposeStream(m_stream);
                m_stream = null;
            }

            deleteTempFile();
            m_alreadyDisposed = true;
        }

        private void prepareToWriteBytes(int count)
        {
            // The check uses where the write ends, not the current length: with a limit of
            // 1048576, writing 10 bytes at position 1048570 ends at 1048580 and moves the data to
            // a file.
            if (m_stream.Position + count <= m_capacity)
                return;

            FileStream fileStream = null;
            long oldPosition = m_stream.Position;
            try
            {
                m_tempFile = Path.GetTempFileName();
                fileStream = new FileStream(m_tempFile, FileMode.Create);
                // GetBuffer gives the memory stream's internal array without copying it; only the
                // first Length bytes are written to the file.
                fileStream.Write(m_memoryStream.GetBuffer(), 0, (int)m_memoryStream.Length);
                m_stream = fileStream;
                m_capacity = 0;

                // Position is restored in the file so the pending write lands where it would have
                // landed in memory.
                m_stream.Position = oldPosition;

                // The memory stream is handed back only after the file holds all of its data.
                disposeStream(m_memoryStream);
                m_memoryStream = null;
            }
            catch (Exception exc)
            {
                if (fileStream != null)
                    fileStream.Dispose();

                // A failure here is logged but not rethrown, and the temporary file is deleted.
                Log.Error("Failed to replace memory stream with a file stream", exc);
                deleteTempFile();
            }
        }

        private void deleteTempFile()
        {
            if (m_tempFile == null)
                return;

            try
            {
                File.Delete(m_tempFile);
            }
            catch (Exception exc)
            {
                Log.Error("Failed to delete temporary file " + m_tempFile, exc);
            }
            finally
            {
                // The name is cleared even when deletion fails, so a later call does not try again
                // and ToString no longer lists it.
                m_tempFile = null;
            }
        }

        private void disposeStream(Stream stream)
        {
            // Only the MemoryStream that came from the get delegate goes back through the dispose
            // delegate; any other stream, such as the temporary file stream, is disposed directly.
            if (stream != m_memoryStream)
                stream.Dispose();
            else
                m_dispose(m_memoryStream);
        }
    }
}
