namespace BitMiracle.OpenJpeg.NET.Internal
{
    /// <summary>
    /// Bit reader and writer over the slice [start, start + m_length) of m_buffer. After a 0xFF
    /// byte, only 7 bits go into the next byte, so that byte's top bit is always 0.
    /// </summary>
    internal class opj_bio_t 
    { 
        /** Pointer to the start of the buffer */ 
        private byte[] m_buffer;
        /** Array used to store the data that will be decoded by the BIO. Start of data. */ 
        private int start;
        /** Length of the bio buffer */
        private uint m_length;
        /** Position in the bio buffer */ 
        private uint m_position; 
        /** Temporary place where each byte is read or written */ 
        private uint buf; 
        /** Coder : number of bits free to write. Decoder : number of bits read - Initialize to 8 to trigger the first bytein at the first decoding pass in the inalign stage*/ 
        private uint ct; 

        /** 
        Create a new Encoder BIO handle 
        @param bp Output buffer, used to place bit-stream 
        @param len Length of the output buffer
        @return Returns a new BIO handle 
        */
        public static opj_bio_t opj_bio_init_enc(byte[] bp, int offset, uint len) 
        { 
            opj_bio_t bio = new opj_bio_t(); 

            bio.m_buffer = bp; 
            bio.start = offset;
            bio.m_length = len; 
            bio.m_position = (uint)offset;

            bio.buf = 0; 
            // All 8 bits of the first byte are free, so the first byteout happens only after 8
            // bits have been written.
            bio.ct = 8; 
            return bio; 
        }

        /** 
        Create a new Decoder BIO handle 
        @param bp Input buffer, where the bit-stream is read 
        @param len Length of the input buffer
        @return Returns a new BIO handle 
        */
        public static opj_bio_t opj_bio_init_dec(byte[] bp, int offset, uint len) 
        {
            opj_bio_t bio = new opj_bio_t(); 

            bio.m_buffer = bp;
            bio.start = offset;
            bio.m_length = len;
            bio.m_position = (uint)offset;

            bio.buf = 0; 
            // ct 0 makes the first getbit load a byte.
            bio.ct = 0; 

            return bio; 
        }

        /** 
        Number of bytes written.
        @return Returns the number of bytes written
        */
        public int opj_bio_numbytes()
        {
            // The count is measured from start, not from the beginning of the array.
            return (int)(m_position - start);
        }

        /** 
        Write bits
        @param v Value of the bits
        @param n Number of bits to write
        */
        public void opj_bio_write(uint v, uint n)
        {
            uint i;

            // The counter runs from n - 1 down to 0. When it wraps past 0 to uint.MaxValue, the
            // test i < n ends the loop. With n == 0 nothing is written.
            for (i = n - 1; i < n; i--)
            {
                opj_bio_putbit((v >> (int)i) & 1);
            }
        }

        /** 
        Read bits
        @param n Number of bits to read
        @return Returrns the corresponding read number
        */
        public uint opj_bio_read(uint n)
        {
            uint i;
            uint v;

            v = 0;
            // Bits arrive most significant first, using the same wrap-around loop as
            // opj_bio_write.
            for (i = n - 1; i < n; i--)
            {
                v += opj_bio_getbit() << (int)i;
            }

            return v;
        }

        /** 
        Flush bits
        @return Returns true if successful, returns false otherwise
        */
        public bool opj_bio_flush()
        {
            if (!opj_bio_byteout()) 
                return false;

            // ct 7 means the byte just written was 0xFF. One more byteout writes a zero byte after
            // it, so the data does not end on 0xFF.
            if (ct == 7) 
            {
                if (!opj_bio_byteout()) 
                    return false;
            }
            return true;
        }

        /** 
        Passes the ending bits (coming from flushing)
        @return Returns true if successful, returns false otherwise
        */

        public bool opj_bio_inalign() 
        {
            // The low 8 bits of buf hold the last byte read. If it was 0xFF, the following byte
            // holds stuffed bits and is consumed too.
            if ((buf & 0xff) == 0xff) 
            {
                if (!opj_bio_bytein())
                    return false;
            }
            ct = 0;
            return true;
        }

        /** 
        Write a bit
        @param b Bit to write (0 or 1)
        */
        private  void opj_bio_putbit(uint b) 
        {
            if (ct == 0)
            {
                opj_bio_byteout();
            }
            ct--;
            buf |= (b << (int)ct);
        }

        /** 
        Read a bit
        @return Returns the read bit
        */

        private uint opj_bio_getbit()
        {
            if (ct == 0)
            {
                opj_bio_bytein();
            }
            ct--;
            return ((buf >> (int)ct) & 1);
        }

        /** 
        Write a byte
        @return Returns true if successful, returns false otherwise
        */
        private bool opj_bio_byteout()
        {
            // The previous byte moves into the high 8 bits, and that byte is the one written. ct
            // is set to 7 when it was 0xFF, which keeps the next byte's top bit at 0.
            buf = (buf << 8) & 0xffff;
            ct = ((buf == 0xff00) ? (uint)7 : (uint)8);

            if (!(m_position < start + m_length)) return false;
            m_buffer[m_position++] = (byte)(buf >> 8);
            return true;
        }

        /** 
        Read a byte
        @return Returns true if successful, returns false otherwise
        */
        private bool opj_bio_bytein()
        {
            // This mirrors byteout. After a 0xFF byte, only bits 6..0 of the next byte are read.
            buf = (buf << 8) & 0xffff;
            ct = ((buf == 0xff00) ? (uint)7 : (uint)8);

            if (!(m_position < start + m_length)) return false;
            buf |= m_buffer[m_position++];

            return true;
        }
    }
}
