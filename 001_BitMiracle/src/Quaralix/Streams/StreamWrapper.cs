/*
 * Adapts a System.IO.Stream to VirtualStream, forwarding length, position, seek, read and write
 * calls to it. After Dispose the forwarding members throw InvalidOperationException, and the
 * wrapped stream is disposed only when the wrapper owns it. GetBuffer, ToArray and the Stream and
 * path WriteTo overloads always throw; WriteTo(VirtualStream) is the way to copy content out.
 */
using System;
using System.IO;

namespace BitMiracle.Quaralix.Streams
{
	class StreamWrapper : VirtualStream, IDisposable
	{
		private const String AlreadyDisposed = "Stream is already disposed";

		private Boolean m_alreadyDisposed;
		/// <summary>
		/// True for streams the wrapper created itself; for a caller's stream it follows the
		/// constructor flag.
		/// </summary>
		private Boolean m_shouldDisposeStream;
		private Stream m_stream;

		public StreamWrapper()
		{
			m_stream = new MemoryStream();
			m_shouldDisposeStream = true;
		}

		public StreamWrapper(String fileName)
		{
			// Opens the file for reading only, so write calls reach a FileStream that cannot
			// write.
			m_stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
			m_shouldDisposeStream = true;
		}

		public StreamWrapper(Stream stream, Boolean shouldDisposeStream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");
			if (!stream.CanRead || !stream.CanSeek)
				throw new ArgumentException("Stream should be seekable and readable.", "stream");

			m_stream = stream;
			m_shouldDisposeStream = shouldDisposeStream;
			// The stream is rewound so reading starts at its beginning, which is why it must be
			// seekable.
			m_stream.Position = 0;
		}

		public override Boolean CanWrite
		{
			get
			{
				if (m_alreadyDisposed)
					throw new InvalidOperationException(AlreadyDisposed);

				return m_stream.CanWrite;
			}
		}

		public override Int64 Length
		{
			get
			{
				if (m_alreadyDisposed)
					throw new InvalidOperationException(AlreadyDisposed);

				return m_stream.Length;
			}

			set
			{
				if (m_alreadyDisposed)
					throw new InvalidOperationException(AlreadyDisposed);

				m_stream.SetLength(value);
			}
		}

		public override Int64 Position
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

		/// <summary>
		/// Returns the wrapped stream without a disposed check; after Dispose it is null.
		/// </summary>
		public Stream Stream
		{
			get
			{
				return m_stream;
			}
		}

		/// <summary>
		/// Repeated calls do nothing; the stream reference is dropped even when it is not disposed
		/// here, so the wrapper no longer reaches it.
		/// </summary>
		public void Dispose()
		{
			if (m_alreadyDisposed)
				return;

			if (m_shouldDisposeStream)
				m_stream.Dispose();

			m_stream = null;
			m_alreadyDisposed = true;
			GC.SuppressFinalize(this);
		}

		public override Int64 Seek(Int64 offset, SeekOrigin loc)
		{
			if (m_alreadyDisposed)
				throw new InvalidOperationException(AlreadyDisposed);

			return m_stream.Seek(offset, loc);
		}

		public override Byte[] GetBuffer()
		{
			throw new InvalidOperationException();
		}

		public override Byte[] ToArray()
		{
			throw new InvalidOperationException();
		}

		public override Int32 Read(Byte[] buffer, Int32 offset, Int32 count)
		{
			if (m_alreadyDisposed)
				throw new InvalidOperationException(AlreadyDisposed);

			return m_stream.Read(buffer, offset, count);
		}

		public override Int32 ReadByte()
		{
			if (m_alreadyDisposed)
				throw new InvalidOperationException(AlreadyDisposed);

			return m_stream.ReadByte();
		}

		public override void Write(Byte[] buffer, Int32 offset, Int32 count)
		{
			if (m_alreadyDisposed)
				throw new InvalidOperationException(AlreadyDisposed);

			m_stream.Write(buffer, offset, count);
		}

		public override void WriteByte(Byte value)
		{
			if (m_alreadyDisposed)
				throw new InvalidOperationException(AlreadyDisposed);

			m_stream.WriteByte(value);
		}

		/// <summary>
		/// Copies the whole stream from its start in 32 KB chunks and puts the position back
		/// afterwards, even if a write fails.
		/// </summary>
		public override void WriteTo(VirtualStream stream)
		{
			Byte[] buffer = new Byte[32768];

			Int64 pos = m_stream.Position;
			m_stream.Position = 0;
			try
			{
				Int32 n;
				while ((n = m_stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					stream.Write(buffer, 0, n);
				}
			}
			finally
			{
				m_stream.Position = pos;
			}
		}

		public override void WriteTo(Stream stream)
		{
			throw new InvalidOperationException();
		}

		public override void WriteTo(String path)
		{
			throw new InvalidOperationException();
		}
	}
}
