/*
 * Reads values of 0 to 32 bits from a byte array, most significant bit first, tracking a byte
 * index and a bit offset inside that byte. Reads are bounded by the length given at construction,
 * counted from the starting offset, and SetPosition and SkipToNextByte move the cursor between
 * reads.
 */
using System;
using System.Diagnostics;

namespace BitMiracle.Quaralix.Streams
{
    internal class InputBitBuffer
    {
        private const int BitsInByte = 8;

        private byte[] m_buffer;
        private int m_initialPosition;
        private int m_position;
        private int m_positionInByte;
        /// <summary>
        /// Number of bits the reader may consume, measured from the initial offset rather than from
        /// the start of the array.
        /// </summary>
        private int m_totalBits;

        public InputBitBuffer(byte[] buffer)
        {
            m_buffer = buffer;
            m_totalBits = m_buffer.Length * BitsInByte;
        }

        public InputBitBuffer(byte[] buffer, int offset, int length)
        {
            if (offset + length > buffer.Length)
                throw new ArgumentOutOfRangeException("offset");

            if (!(length > 0))
                throw new ArgumentOutOfRangeException("length");

            m_buffer = buffer;
            m_position = offset;
            m_initialPosition = offset;
            m_totalBits = length * BitsInByte;
        }

        public int Position { get { return m_position; } }

        public int PositionInByte { get { return m_positionInByte; } }

        public void SetPosition(int position, int positionInByte)
        {
            if (position < m_initialPosition)
                throw new ArgumentOutOfRangeException("position");

            m_position = position;
            m_positionInByte = positionInByte;
        }

        public bool CanRead(int bitCount)
        {
            // Bits used so far are the whole bytes passed since the start times eight plus the bit
            // offset; the read fits if that plus bitCount stays within the total.
            return ((m_position - m_initialPosition) * BitsInByte + m_positionInByte + bitCount) <= m_totalBits;
        }

        public int Read(int bitCount)
        {
            if ((m_position - m_initialPosition) * BitsInByte + m_positionInByte + bitCount > m_totalBits)
                throw new ArgumentOutOfRangeException("bitCount");

            // We can read no more then 32 bit - one integer
            if (bitCount < 0 || bitCount > 32)
                throw new ArgumentOutOfRangeException("bitCount");

            // Zero-bit read, return 0
            if (bitCount == 0)
                return 0;

            // Single-byte read, avoid unnecessary calculations
            if (m_positionInByte == 0 && bitCount == 8)
            {
                byte b = m_buffer[m_position++];
                return b;
            }

            int loadedBits = 0;
            int accumulated = 0;
            // Whole bytes are loaded until they hold the bit offset plus bitCount bits; the first
            // pass always loads one.
            while ((loadedBits == 0) || (loadedBits - m_positionInByte < bitCount))
            {
                byte nextByte = m_buffer[m_position++];
                accumulated <<= BitsInByte;
                accumulated += nextByte;
                loadedBits += BitsInByte;
            }

            // Example: at bit offset 3, reading 7 bits loads two bytes (16 bits); the new offset
            // is (3+7)%8 = 2, so the bits are shifted right by 6, the second byte is stepped back
            // to because only 2 of its bits are used, and the mask keeps the 7 bits at positions 3
            // to 9 from the top.
            m_positionInByte = (m_positionInByte + bitCount) % BitsInByte;
            if (m_positionInByte != 0)
            {
                accumulated >>= (BitsInByte - m_positionInByte);
                --m_position;
            }

            if (bitCount < 32)
            {
                Debug.Assert(bitCount >= 0 && bitCount <= 0x1F);
                int mask = (1 << bitCount) - 1;
                accumulated &= mask;
            }

            return accumulated;
        }

        public void SkipToNextByte()
        {
            if (m_positionInByte == 0)
                return;

            m_positionInByte = 0;
            ++m_position;
        }
    }
}
