using System;

namespace BitMiracle.Quaralix.Streams
{
    /// <summary>
    /// Packs bit fields most significant bit first into the caller's fixed array, which never
    /// grows. m_remaining is the number of free low bits in the byte at m_position - 1.
    /// </summary>
    internal class OutputBitBuffer
    {
        private const int BitsInByte = 8;
        private const int MaxBitsInStorage = 32;

        private byte[] m_buffer;
        private int m_position;
        private int m_remaining;

        public OutputBitBuffer(byte[] buffer)
        {
            m_buffer = buffer;
            Reset();
        }

        /// <summary>
        /// The array must be cleared because write ORs new bits into bytes already present.
        /// </summary>
        public void Reset()
        {
            m_position = 0;
            m_remaining = 0;

            Array.Clear(m_buffer, 0, m_buffer.Length);
        }

        public byte[] GetBytes()
        {
            return m_buffer;
        }

        public void Write(uint bitStorage, int bitCount)
        {
            if (bitCount == 0)
                return;

            if (bitCount > MaxBitsInStorage)
                throw new ArgumentOutOfRangeException("bitCount");

            // Writes the bitCount % 8 top bits first, then full bytes, highest first. For 12 bits,
            // bits 11 to 8 go as a 4-bit field and bits 7 to 0 as 8 bits.
            for (int bytesToWrite = bitCount / BitsInByte, remainingBits = bitCount % BitsInByte; bytesToWrite >= 0; bytesToWrite--)
            {
                if (remainingBits > 0)
                {
                    byte bits = (byte)(bitStorage >> (bytesToWrite * BitsInByte));
                    write(bits, remainingBits);
                }

                if (bytesToWrite > 0)
                    remainingBits = BitsInByte;
            }
        }

        private void write(byte bits, int bitCount)
        {
            if (m_remaining > 0)
            {
                byte existingByte = m_buffer[m_position - 1];
                if (bitCount > m_remaining)
                {
                    // Bits overlap two bytes. First shift them right to fit them in just
                    // remaining bits, then shift left to fit them in free space at end
                    // of the buffer and after that OR with what is already in buffer
                    existingByte |= (byte)((bits & 0xFF >> (BitsInByte - bitCount)) >> (bitCount - m_remaining));
                }
                else
                {
                    // Bits fit in remaining space. Shift remaining bits right
                    // to fit them in just bitCount bits, then shift left to fit them
                    // in free space at end of the buffer
                    // Finally OR with what is already in buffer
                    existingByte |= (byte)((bits & 0xFF >> (BitsInByte - bitCount)) << (m_remaining - bitCount));
                }
                m_buffer[m_position - 1] = existingByte;
            }

            // Spilled low bits start a fresh byte, left-aligned. With 3 bits free and 5 written,
            // the new byte holds the last 2 bits at the top and leaves 6 free.
            if (bitCount > m_remaining)
            {
                m_remaining = BitsInByte - (bitCount - m_remaining);
                m_buffer[m_position++] = (byte)(bits << m_remaining);
            }
            else
                m_remaining -= bitCount;
        }
    }
}
