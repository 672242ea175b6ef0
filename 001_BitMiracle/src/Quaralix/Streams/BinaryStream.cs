/*
 * Reads and writes 16-, 32- and 64-bit integers and byte arrays on a wrapped stream in the byte
 * order set by Mode, which can be switched between calls. Multi-byte values pass through one
 * shared 8-byte scratch buffer, so one instance must not be used from two threads at once. The
 * Const reads peek at a value and seek back to where they started, which needs a seekable stream.
 * The stream is disposed only when the instance created it itself as an in-memory stream.
 */
using System;
using System.IO;

namespace BitMiracle.Quaralix.Streams
{
    /// <summary>
    /// Utility class for convenient IO on Stream objects
    /// using a specific byte ordering scheme.
    /// </summary>
    internal class BinaryStream : IDisposable
    {
        public enum EndianMode { LittleEndian, BigEndian }

        private Stream m_stream;
        /// <summary>
        /// True only for the stream made by the parameterless constructor; a stream handed in by
        /// the caller stays open after Dispose.
        /// </summary>
        private bool m_streamShouldBeDisposed;
        private EndianMode m_mode;
        /// <summary>
        /// Scratch space sized for the largest value, a long; every typed read and write overwrites
        /// it.
        /// </summary>
        private byte[] m_buffer = new byte[8];  // read and write buffer

        public BinaryStream(EndianMode mode)
        {
            m_stream = new MemoryStream();
            m_streamShouldBeDisposed = true;
            m_mode = mode;
        }

        public BinaryStream(Stream stream, EndianMode mode)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            m_stream = stream;
            m_mode = mode;
        }

        public EndianMode Mode { set { m_mode = value; } get { return m_mode; } }

        public long Position { set { m_stream.Position = value; } get { return m_stream.Position; } }

        public long Length { get { return m_stream.Length; } }

        // IDisposable Members
        public void Dispose()
        {
            // Clearing the flag and the stream makes repeated Dispose calls do nothing.
            if (m_streamShouldBeDisposed && m_stream != null)
            {
                m_streamShouldBeDisposed = false;
                if (m_stream != null)
                    m_stream.Dispose();

                m_stream = null;
            }
        }

        public byte[] ToArray()
        {
            // Copies the whole stream from its start, not from Position; see StreamUtils.ToArray.
            return StreamUtils.ToArray(m_stream);
        }

        public void SetLength(long value)
        {
            m_stream.SetLength(value);
        }

        // Stream Wrappers
        public int Read(byte[] buffer, int offset, int count)
        {
            return m_stream.Read(buffer, offset, count);
        }

        public int ReadByte()
        {
            return m_stream.ReadByte();
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            m_stream.Write(buffer, offset, count);
        }

        public long Seek(long offset, SeekOrigin origin)
        {
            return m_stream.Seek(offset, origin);
        }

        #region Byte Reading
        public byte[] ReadByteArray(int count)
        {
            byte[] value = new byte[count];
            // Takes whatever a single Read returns; positions it does not fill stay zero.
            m_stream.Read(value, 0, count);

            return value;
        }

        public sbyte[] ReadSByteArray(int count)
        {
            byte[] buffer = ReadByteArray(count);
            sbyte[] value = new sbyte[buffer.Length];
            // Each byte is reinterpreted, so 0xFF becomes -1.
            for (int i = 0; i < buffer.Length; i++)
                value[i] = (sbyte)buffer[i];

            return value;
        }

        public int ReadShort(out short value)
        {
            // Fewer than two bytes means the stream ended inside the value; an
            // EndOfStreamException is thrown, and the position stays past the bytes already taken.
            int bytes = Read(m_buffer, 0, 2);
            if (bytes < 2)
                throw new EndOfStreamException();

            // Big-endian puts the high byte first: bytes 0x12 0x34 give 0x1234, while the same
            // bytes read little-endian give 0x3412.
            if (m_mode == EndianMode.BigEndian)
                value = (short)(m_buffer[1] | m_buffer[0] << 8);
            else
                value = (short)(m_buffer[0] | m_buffer[1] << 8);

            return bytes;
        }

        public int ReadUShort(out ushort value)
        {
            short value2;
            int bytes = ReadShort(out value2);
            // The cast keeps the bit pattern, so -1 read as a short becomes 65535.
            value = (ushort)value2;

            return bytes;
        }

        public short[] ReadShortArray(int count)
        {
            // A request for zero or fewer elements is refused rather than giving an empty array;
            // each element is read with ReadShort and can throw at end of stream.
            if (count < 1)
                throw new ArgumentException("Incorrect array size");

            short[] value = new short[count];
            for (int i = 0; i < count; i++)
            {
                short val;
                ReadShort(out val);
                value[i] = val;
            }

            return value;
        }

        public ushort[] ReadUShortArray(int count)
        {
            if (count < 1)
                throw new ArgumentException("Incorrect array size");

            ushort[] value = new ushort[count];
            for (int i = 0; i < count; i++)
            {
                short val;
                ReadShort(out val);
                value[i] = (ushort)val;
            }

            return value;
        }

        public int ReadInt(out int value)
        {
            int bytes = Read(m_buffer, 0, 4);
            if (bytes < 4)
                throw new EndOfStreamException();

            // Bytes 0x00 0x00 0x01 0x02 give 258 big-endian and 0x02010000 little-endian.
            if (m_mode == EndianMode.BigEndian)
                value = m_buffer[0] << 24 | m_buffer[1] << 16 | m_buffer[2] << 8 | m_buffer[3];
            else
                value = m_buffer[3] << 24 | m_buffer[2] << 16 | m_buffer[1] << 8 | m_buffer[0];

            return bytes;
        }

        public int ReadUInt(out uint value)
        {
            int value2;
            int bytes = ReadInt(out value2);
            value = (uint)value2;

            return bytes;
        }

        public uint[] ReadUIntArray(int count)
        {
            if (count < 1)
                throw new ArgumentException("Incorrect array size");

            uint[] value = new uint[count];
            for (int i = 0; i < count; i++)
            {
                int val;
                ReadInt(out val);
                value[i] = (uint)val;
            }

            return value;
        }

        public int ReadLong(out long value)
        {
            int bytes = Read(m_buffer, 0, 8);
            if (bytes < 8)
                throw new EndOfStreamException();

            // Reversing the big-endian bytes lets one little-endian assembly serve both orders;
            // the two 32-bit halves are combined as unsigned so the low half is not sign-extended
            // into the high one.
            if (m_mode == EndianMode.BigEndian)
                Array.Reverse(m_buffer, 0, 8);

            uint temp = (uint)(m_buffer[0] | m_buffer[1] << 8 | m_buffer[2] << 16 | m_buffer[3] << 24);
            uint temp2 = (uint)(m_buffer[4] | m_buffer[5] << 8 | m_buffer[6] << 16 | m_buffer[7] << 24);

            value = (long)((ulong)temp2 << 32 | temp);
            return bytes;
        }
        #endregion

        #region Byte Writing
        /// <summary>
        /// Each writer returns the number of bytes it wrote, which the array writers below add up.
        /// </summary>
        public int WriteByteArray(byte[] values)
        {
            m_stream.Write(values, 0, values.Length);

            return values.Length;
        }

        public int WriteSByteArray(sbyte[] values)
        {
            for (int i = 0; i < values.Length; i++)
                m_stream.WriteByte((byte)values[i]);

            return values.Length;
        }

        public int WriteShort(short value)
        {
            // The value's low byte goes last in big-endian order and first in little-endian order,
            // so 0x1234 is written as 12 34 or 34 12.
            if (m_mode == EndianMode.BigEndian)
            {
                m_buffer[1] = (byte)value;
                m_buffer[0] = (byte)(value >> 8);
            }
            else
            {
                m_buffer[0] = (byte)value;
                m_buffer[1] = (byte)(value >> 8);
            }

            m_stream.Write(m_buffer, 0, 2);
            return 2;
        }

        public int WriteUShort(ushort value)
        {
            // Casting keeps the bits, so the unsigned writers share the signed ones.
            return WriteShort((short)value);
        }

        /// <summary>
        /// Each element adds 2 to the total, so the result is twice the array length.
        /// </summary>
        public int WriteShortArray(short[] values)
        {
            int totalSize = 0;
            for (int i = 0; i < values.Length; i++)
                totalSize += WriteShort(values[i]);

            return totalSize;
        }

        public int WriteUShortArray(ushort[] values)
        {
            int totalSize = 0;
            for (int i = 0; i < values.Length; i++)
                totalSize += WriteShort((short)values[i]);

            return totalSize;
        }

        public int WriteInt(int value)
        {
            if (m_mode == EndianMode.BigEndian)
            {
                m_buffer[3] = (byte)value;
                m_buffer[2] = (byte)(value >> 8);
                m_buffer[1] = (byte)(value >> 16);
                m_buffer[0] = (byte)(value >> 24);
            }
            else
            {
                m_buffer[0] = (byte)value;
                m_buffer[1] = (byte)(value >> 8);
                m_buffer[2] = (byte)(value >> 16);
                m_buffer[3] = (byte)(value >> 24);
            }

            m_stream.Write(m_buffer, 0, 4);
            return 4;
        }

        public int WriteUInt(uint value)
        {
            return WriteInt((int)value);
        }

        public int WriteUIntArray(uint[] values)
        {
            int totalSize = 0;
            for (int i = 0; i < values.Length; i++)
                totalSize += WriteInt((int)values[i]);

            return totalSize;
        }

        public int WriteLong(long value)
        {
            // The bytes are laid out little-endian first and reversed for big-endian, mirroring
            // ReadLong.
            m_buffer[0] = (byte)value;
            m_buffer[1] = (byte)(value >> 0x8);
            m_buffer[2] = (byte)(value >> 0x10);
            m_buffer[3] = (byte)(value >> 0x18);
            m_buffer[4] = (byte)(value >> 0x20);
            m_buffer[5] = (byte)(value >> 0x28);
            m_buffer[6] = (byte)(value >> 0x30);
            m_buffer[7] = (byte)(value >> 0x38);

            if (m_mode == EndianMode.BigEndian)
                Array.Reverse(m_buffer, 0, 8);

            m_stream.Write(m_buffer, 0, 8);
            return 8;
        }
        #endregion

        #region Const Read
        /// <summary>
        /// Peeks at the next 16-bit value in the current byte order and seeks back, so Position is
        /// unchanged after a successful read.
        /// </summary>
        public ushort ConstReadUShort()
        {
            long start = m_stream.Position;
            short length;
            ReadShort(out length);
            m_stream.Seek(start, SeekOrigin.Begin);

            return (ushort)length;
        }

        public ushort ConstReadUShort(int offset)
        {
            long start = m_stream.Position;
            // The offset is counted from the start of the stream, not from the current position.
            m_stream.Seek(offset, SeekOrigin.Begin);
            short length;
            ReadShort(out length);
            m_stream.Seek(start, SeekOrigin.Begin);

            return (ushort)length;
        }

        public uint ConstReadUInt()
        {
            long start = m_stream.Position;
            int length;
            ReadInt(out length);
            m_stream.Seek(start, SeekOrigin.Begin);

            return (uint)length;
        }

        public byte[] ConstRead(int count)
        {
            // Peeks at count bytes from the current position; that position is cast to int, so it
            // must fit in that range.
            return ConstRead(count, (int)m_stream.Position);
        }

        public byte[] ConstRead(int count, int offset)
        {
            long start = m_stream.Position;
            m_stream.Seek(offset, SeekOrigin.Begin);
            byte[] buffer = new byte[count];
            // Only one Read is made, so bytes past the end of the stream stay zero in the result.
            m_stream.Read(buffer, 0, count);
            m_stream.Seek(start, SeekOrigin.Begin);

            return buffer;
        }
        #endregion
    }
}
