/*
 * Provides an in-memory VirtualStream over a byte array, either a slice of a caller's array or a
 * private copy read from a file, stream or another wrapper. Positions and the end are kept as
 * absolute array indices, and the public Length and Position subtract m_origin, so a slice
 * starting at index 10 reports position 0 there. Writes past the end grow the array through
 * ensureCapacity, but only for an expandable wrapper; otherwise they throw once capacity is
 * reached. Bytes exposed by extending the end are zeroed, either by reallocation or by
 * Array.Clear.
 */
using System;
using System.IO;

namespace BitMiracle.Quaralix.Streams
{
	class BytesWrapper : VirtualStream
	{
		private const Int32 MaxStreamLength = Int32.MaxValue;

		private Byte[] m_buffer;
		/// <summary>
		/// Array index that is stream position 0; m_length, m_capacity and m_position are absolute
		/// indices from the array start, not from here.
		/// </summary>
		private Int32 m_origin;
		private Int32 m_capacity;
		private Int32 m_length;
		private Int32 m_position;
		/// <summary>
		/// The parameterless, file and Stream constructors set it; array constructors leave it
		/// false unless passed true; copies inherit it.
		/// </summary>
		private Boolean m_expandable;

		/// <summary>
		/// Starts empty and expandable, so the first write allocates at least 256 bytes.
		/// </summary>
		public BytesWrapper()
			: this(new Byte[0])
		{
			m_expandable = true;
		}

		/// <summary>
		/// Wraps the caller's array itself; writes go into it and it cannot grow.
		/// </summary>
		public BytesWrapper(Byte[] buffer)
			: this(buffer, 0, buffer.Length)
		{
		}

		public BytesWrapper(Byte[] buffer, Boolean expandable)
			: this(buffer, 0, buffer.Length)
		{
			m_expandable = expandable;
		}

		/// <summary>
		/// Example: index 10 and count 20 give origin 10, position 10, end and capacity 30, so
		/// Length reports 20. The last check uses a subtraction so index plus count cannot
		/// overflow.
		/// </summary>
		public BytesWrapper(Byte[] buffer, Int32 index, Int32 count)
		{
			if (buffer == null)
				throw new ArgumentNullException("buffer");
			if (index < 0)
				throw new ArgumentOutOfRangeException("index");
			if (count < 0)
				throw new ArgumentOutOfRangeException("count");
			if (buffer.Length - index < count)
				throw new ArgumentOutOfRangeException("count");

			m_buffer = buffer;
			m_origin = index;
			m_position = index;
			m_length = index + count;
			m_capacity = index + count;
		}

		/// <summary>
		/// Reads the whole file into a new array and closes it before returning.
		/// </summary>
		public BytesWrapper(String fileName)
		{
			if (fileName == null)
				throw new ArgumentNullException("fileName");

			using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				constructFromStream(fs);

			m_expandable = true;
		}

		public BytesWrapper(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");
			if (!stream.CanRead)
				throw new ArgumentException("Stream should be readable.", "stream");

			constructFromStream(stream);
			m_expandable = true;
		}

		/// <summary>
		/// A BytesWrapper is deep-copied, a StreamWrapper's underlying stream is read in full from
		/// its start, and any other VirtualStream is rejected.
		/// </summary>
		public BytesWrapper(VirtualStream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			BytesWrapper bytesWrapper = stream as BytesWrapper;
			if (bytesWrapper != null)
			{
				constructFromBytesWrapper(bytesWrapper);
				return;
			}

			StreamWrapper streamWrapper = stream as StreamWrapper;
			if (streamWrapper != null)
			{
				constructFromStream(streamWrapper.Stream);
				m_expandable = true;
				return;
			}

			throw new ArgumentOutOfRangeException("stream");
		}

		public BytesWrapper(BytesWrapper stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			constructFromBytesWrapper(stream);
		}

		public override Boolean CanWrite
		{
			get { return true; }
		}

		public override Int64 Length
		{
			get
			{
				return m_length - m_origin;
			}

			// Shrinking moves the end and clamps the position. Growing without reallocation clears
			// the stale bytes between the old and new end; ensureCapacity returns true only after
			// allocating a fresh zeroed array, which needs no clearing. Example: origin 0, end 10,
			// capacity 256, Length = 50 clears bytes 10 to 49.
			set
			{
				if (value > Int32.MaxValue)
					throw new ArgumentOutOfRangeException("value");

				if (value < 0 || value > (MaxStreamLength - m_origin))
					throw new ArgumentOutOfRangeException("value");

				Int32 newLength = m_origin + (Int32)value;
				Boolean clearRequired = ensureCapacity(newLength);
				if (!clearRequired && newLength > m_length)
					Array.Clear(m_buffer, m_length, newLength - m_length);

				m_length = newLength;
				if (m_position > newLength)
					m_position = newLength;
			}
		}

		public override Int64 Position
		{
			get
			{
				return m_position - m_origin;
			}

			// Any non-negative position is accepted, even past the end; reads there return nothing
			// and a later write zero-fills the gap.
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException("value");
				if (value > Int32.MaxValue)
					throw new ArgumentOutOfRangeException("value");

				m_position = m_origin + (Int32)value;
			}
		}

		/// <summary>
		/// Offsets above Int32.MaxValue are rejected and each origin is checked so the result
		/// cannot fall before m_origin; seeking past the end is allowed. The return value is
		/// relative to the origin.
		/// </summary>
		public override Int64 Seek(Int64 offset, SeekOrigin loc)
		{
			if (offset > Int32.MaxValue)
				throw new ArgumentOutOfRangeException("offset");

			switch (loc)
			{
				case SeekOrigin.Begin:
					if (offset < 0)
						throw new IOException("Seek before begin");
					m_position = m_origin + (Int32)offset;
					break;
				case SeekOrigin.Current:
					if (offset + m_position < m_origin)
						throw new IOException("Seek before begin");
					m_position += (Int32)offset;
					break;
				case SeekOrigin.End:
					if (m_length + offset < m_origin)
						throw new IOException("Seek before begin");
					m_position = m_length + (Int32)offset;
					break;
				default:
					throw new ArgumentException("Invalid seek origin");
			}

			return m_position - m_origin;
		}

		/// <summary>
		/// The raw array is handed out only for unsliced wrappers; it can be longer than Length,
		/// since capacity beyond the end is included.
		/// </summary>
		public override Byte[] GetBuffer()
		{
			if (m_origin != 0)
				throw new UnauthorizedAccessException("Unauthorized access to stream buffer");
			return m_buffer;
		}

		public override Byte[] ToArray()
		{
			Byte[] copy = new Byte[m_length - m_origin];
			Buffer.BlockCopy(m_buffer, m_origin, copy, 0, m_length - m_origin);
			return copy;
		}

		public override Int32 Read(Byte[] buffer, Int32 offset, Int32 count)
		{
			if (buffer == null)
				throw new ArgumentNullException("buffer");

			if (offset < 0)
				throw new ArgumentOutOfRangeException("offset");
			if (count < 0)
				throw new ArgumentOutOfRangeException("count");
			if (buffer.Length - offset < count)
				throw new ArgumentOutOfRangeException("count");

			// Bytes available from the position, zero or negative when it is at or past the end,
			// and then nothing is read. Up to 8 bytes are copied in a loop, more with
			// Buffer.BlockCopy; both give the same bytes.
			Int32 n = m_length - m_position;
			if (n > count)
				n = count;
			if (n <= 0)
				return 0;

			if (n <= 8)
			{
				Int32 byteCount = n;
				while (--byteCount >= 0)
					buffer[offset + byteCount] = m_buffer[m_position + byteCount];
			}
			else
			{
				Buffer.BlockCopy(m_buffer, m_position, buffer, offset, n);
			}

			m_position += n;
			return n;
		}

		public override Int32 ReadByte()
		{
			if (m_position >= m_length)
				return -1;

			return m_buffer[m_position++];
		}

		public override void Write(Byte[] buffer, Int32 offset, Int32 count)
		{
			if (buffer == null)
				throw new ArgumentNullException("buffer");
			if (offset < 0)
				throw new ArgumentOutOfRangeException("offset");
			if (count < 0)
				throw new ArgumentOutOfRangeException("count");
			if (buffer.Length - offset < count)
				throw new ArgumentOutOfRangeException("offset");

			// Absolute end of this write; a negative value means position plus count passed
			// Int32.MaxValue.
			Int32 i = m_position + count;

			if (i < 0)
				throw new IOException("Stream is too long");

			if (i > m_length)
			{
				// If the position was seeked past the end, the gap must be zeroed unless
				// ensureCapacity just allocated a fresh zeroed array. Example: end 10, position
				// 20, 5 bytes written: bytes 10 to 24 are cleared, then 20 to 24 are overwritten.
				Boolean mustClear = (m_position > m_length);

				if (i > m_capacity && ensureCapacity(i))
					mustClear = false;

				if (mustClear)
					Array.Clear(m_buffer, m_length, i - m_length);

				m_length = i;
			}

			if (count <= 8)
			{
				Int32 byteCount = count;
				while (--byteCount >= 0)
					m_buffer[m_position + byteCount] = buffer[offset + byteCount];
			}
			else
			{
				Buffer.BlockCopy(buffer, offset, m_buffer, m_position, count);
			}

			m_position = i;
		}

		public override void WriteByte(Byte value)
		{
			// Same growth rule as Write for one byte; only the gap up to the position is cleared,
			// since the byte itself is written next.
			if (m_position >= m_length)
			{
				Int32 newLength = m_position + 1;

				Boolean mustClear = (m_position > m_length);
				if (newLength >= m_capacity && ensureCapacity(newLength))
					mustClear = false;

				if (mustClear)
					Array.Clear(m_buffer, m_length, m_position - m_length);

				m_length = newLength;
			}

			m_buffer[m_position++] = value;
		}

		/// <summary>
		/// Each WriteTo overload writes the full content from origin to end whatever the current
		/// position, which is left unchanged.
		/// </summary>
		public override void WriteTo(VirtualStream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			stream.Write(m_buffer, m_origin, m_length - m_origin);
		}

		public override void WriteTo(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			stream.Write(m_buffer, m_origin, m_length - m_origin);
		}

		public override void WriteTo(String path)
		{
			if (path == null)
				throw new ArgumentNullException("path");

			using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read)) {
				fs.Write(m_buffer, m_origin, m_length - m_origin);
			}
		}

		/// <summary>
		/// Two wrappers are equal when their content from origin to end matches byte for byte;
		/// origins, positions and capacities may differ.
		/// </summary>
		public override Boolean Equals(Object obj)
		{
			if (obj == null)
				return false;

			BytesWrapper bytesWrapper = obj as BytesWrapper;
			if (bytesWrapper == null)
				return false;

			if (this == bytesWrapper)
				return true;

			if (Length != bytesWrapper.Length)
				return false;

			Byte[] thisBuffer = m_buffer;
			Byte[] otherBuffer = bytesWrapper.m_buffer;
			Int32 length = m_length - m_origin;
			for (Int32 i = 0; i < length; i++)
			{
				if (thisBuffer[m_origin + i] != otherBuffer[bytesWrapper.m_origin + i])
					return false;
			}

			return true;
		}

		public override Int32 GetHashCode()
		{
			return base.GetHashCode();
		}
		
		//
		// Private members
		//
		private Boolean ensureCapacity(Int32 value)
		{
			// Returns false when value already fits, and true after moving to a new zeroed array
			// that keeps the bytes up to m_length. The new size is at least 256 and at least
			// double the old. Example: capacity 300 and value 310 give 600; capacity 0 and value
			// 10 give 256; capacity 1000 and value 5000 give 5000. A non-expandable wrapper throws
			// instead of growing.
			if (value < 0)
				throw new IOException("Stream is too long");

			if (value <= m_capacity)
				return false;

			Int32 newCapacity = value;
			if (newCapacity < 0x100)
				newCapacity = 0x100;

			if (newCapacity < (m_capacity * 2))
				newCapacity = m_capacity * 2;

			if (newCapacity != m_capacity)
			{
				if (!m_expandable)
					throw new IOException("Stream is not expandable");

				if (newCapacity < m_length)
					throw new ArgumentOutOfRangeException("value");

				if (newCapacity > 0)
				{
					Byte[] newBuffer = new Byte[newCapacity];
					// Copying from index 0 keeps any bytes before the origin, so absolute indices
					// stay valid.
					if (m_length > 0)
						Buffer.BlockCopy(m_buffer, 0, newBuffer, 0, m_length);

					m_buffer = newBuffer;
				}
				else
					m_buffer = null;
				
				m_capacity = newCapacity;
			}

			return true;
		}

		private void constructFromStream(Stream stream)
		{
			// Reading starts from the stream's beginning, so the stream must allow setting
			// Position; Read may return fewer bytes than asked, hence the loop.
			stream.Position = 0;

			Int32 offset = 0;
			Int64 l = stream.Length;
			if (l > Int32.MaxValue)
				throw new IOException("File is too long (greater than 2GB).");

			Int32 count = (Int32)l;
			m_buffer = new Byte[count];
			m_length = count;
			m_capacity = count;
			m_origin = 0;

			while (count > 0)
			{
				Int32 n = stream.Read(m_buffer, offset, count);
				// A zero read before all Length bytes arrived means the stream was shorter than it
				// reported.
				if (n == 0)
					throw new IOException("Unexpected end of file.");

				offset += n;
				count -= n;
			}
		}

		/// <summary>
		/// Deep copy of the whole array, including bytes before the origin, with the same indices
		/// and growth flag, so the two wrappers share no data.
		/// </summary>
		private void constructFromBytesWrapper(BytesWrapper stream)
		{
			m_buffer = new Byte[stream.m_buffer.Length];
			Buffer.BlockCopy(stream.m_buffer, 0, m_buffer, 0, m_buffer.Length);

			m_origin = stream.m_origin;
			m_capacity = stream.m_capacity;
			m_length = stream.m_length;
			m_position = stream.m_position;
			m_expandable = stream.m_expandable;
		}
	}
}
