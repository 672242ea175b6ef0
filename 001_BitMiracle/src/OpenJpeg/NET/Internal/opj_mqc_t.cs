/*
 * Binary arithmetic (MQ) encoder and decoder that codes each bit against one of 19 adaptive
 * probability contexts, writing into or reading from a caller-supplied byte array. To encode, call
 * opj_mqc_init_enc, choose a context with opj_mqc_setcurctx, then call opj_mqc_encode per bit.
 * Each coded bit shrinks the interval a, may move c, advances the context through the shared
 * mqc_states table and renormalises, emitting a byte through opj_mqc_byteout whenever ct reaches
 * zero. Decoding mirrors this: opj_mqc_init_dec primes c, opj_mqc_decode compares c with the
 * context's qeval, and opj_mqc_renormd pulls bytes through opj_mqc_bytein.
 */
namespace BitMiracle.OpenJpeg.NET.Internal
{
    internal class opj_mqc_t
    {
        private const int MQC_NUMCTXS = 19;

        /// <summary>
        /// c is the code register, a the interval size, and ct the number of shifts left before the
        /// next byte moves out (encoder) or in (decoder).
        /// </summary>
        private uint c;
        private uint a;
        private uint ct;

        /// <summary>
        /// Index of the last byte written when encoding, or of the current byte when decoding.
        /// </summary>
        private int m_bp;
        private byte[] start;
        private int m_initialOffset;
        private int m_length;
        private int curctx;

        private opj_mqc_state_t[] ctxs = new opj_mqc_state_t[MQC_NUMCTXS];

        public opj_mqc_t()
        {
        }

        public uint opj_mqc_numbytes()
        {
            return (uint)(m_bp - m_initialOffset);
        }

        public void opj_mqc_resetstates()
        {
            for (uint i = 0; i < MQC_NUMCTXS; i++)
                ctxs[i] = opj_mqc_state_t.mqc_states[0];
        }

        public void opj_mqc_setstate(uint ctxno, uint msb, int prob)
        {
            // The table index is msb + 2 * prob, so msb 0 with prob 46 selects entry 92.
            ctxs[ctxno] = opj_mqc_state_t.mqc_states[msb + (prob << 1)];
        }

        public void opj_mqc_init_enc(byte[] b)
        {
            opj_mqc_setcurctx(0);
            a = 0x8000;
            c = 0;
            m_initialOffset = 0;
            // Starting one before the buffer makes byteout's first branch write start[0] without
            // examining a previous byte.
            m_bp = -1;
            ct = 12;
            start = b;
        }

        public void opj_mqc_setcurctx(byte ctxno)
        {
            curctx = ctxno;
        }

        public void opj_mqc_encode(uint d)
        {
            if (ctxs[curctx].mps == d)
                opj_mqc_codemps();
            else
                opj_mqc_codelps();
        }

        public void opj_mqc_flush()
        {
            // Pads c, then pushes out two bytes; a trailing 0xff byte is left out of the count
            // because m_bp is advanced only when the last byte differs from 0xff.
            opj_mqc_setbits();
            c <<= (int)ct;
            opj_mqc_byteout();
            c <<= (int)ct;
            opj_mqc_byteout();

            if (start[m_bp] != 0xff)
                m_bp++;
        }

        public void opj_mqc_bypass_init_enc()
        {
            c = 0;
            ct = 8;
        }

        /// <summary>
        /// Bits fill each byte from the top down; a byte written as 0xff leaves only 7 bits for the
        /// next one.
        /// </summary>
        public void opj_mqc_bypass_enc(uint d)
        {
            ct--;
            c = c + (d << (int)ct);
            if (ct == 0)
            {
                m_bp++;
                start[m_bp] = (byte)c;
                ct = 8;
                if (start[m_bp] == 0xff)
                {
                    ct = 7;
                }
                c = 0;
            }
        }

        public uint opj_mqc_bypass_flush_enc()
        {
            if (ct != 0)
            {
                // Pads the rest of the byte with alternating bits starting at 0; with ct 3 the
                // bits 0, 1, 0 land at positions 2, 1, 0, adding 0b010.
                byte bit = 0; /* 0 = 0xFF stuffing following, 1 = 1-bit stuffing */
                while (ct != 0)
                {
                    ct--;
                    c += (uint)(bit << (int)ct);
                    bit = (byte)((bit + 1) & 1);
                }
                m_bp++;
                start[m_bp] = (byte)c;
                ct = 8;
                c = 0;
            }
            return (1);
        }

        public void opj_mqc_reset_enc()
        {
            opj_mqc_resetstates();
            // Every context restarts in state 0, then the last, second-to-last and first contexts
            // get their own starting states.
            opj_mqc_setstate(MQC_NUMCTXS - 1, 0, 46);
            opj_mqc_setstate(MQC_NUMCTXS - 2, 0, 3);
            opj_mqc_setstate(0, 0, 4);
        }

        public uint opj_mqc_restart_enc()
        {
            // n counts the bits still held in c; bytes are pushed out until they are all gone,
            // then one final byte follows.
            int n = (int)(12 - ct);
            c <<= (int)ct;
            while (n > 0)
            {
                opj_mqc_byteout();
                n -= (int)ct;
                c <<= (int)ct;
            }
            opj_mqc_byteout();
            return (1);
        }

        public void opj_mqc_restart_init_enc()
        {
            opj_mqc_setcurctx(0);
            a = 0x8000;
            c = 0;
            ct = 12;
            // Steps back onto the last written byte so byteout treats it as the previous byte; if
            // it is 0xff, ct 13 allows one extra shift before the first byteout.
            m_bp--;
            if (start[m_bp] == 0xff)
            {
                ct = 13;
            }
        }

        public void opj_mqc_erterm_enc()
        {
            // With ct 12 this is 0 and no byte is pushed in the loop; each pass subtracts the ct
            // that byteout set (7 or 8).
            int ec = (int)(11 - ct + 1);
            while (ec > 0)
            {
                c <<= (int)ct;
                ct = 0;
                opj_mqc_byteout();
                ec -= (int)ct;
            }
            if (start[m_bp] != 0xff)
                opj_mqc_byteout();
        }

        public void opj_mqc_segmark_enc()
        {
            opj_mqc_setcurctx(MQC_NUMCTXS - 1);

            // Encodes 1, 0, 1, 0 in the last context.
            for (uint i = 1; i < 5; ++i)
            {
                opj_mqc_encode(i % 2);
            }
        }

        public bool opj_mqc_init_dec(byte[] b, int initialOffset, uint len)
        {
            opj_mqc_setcurctx(0);
            start = b;
            m_length = (int)len;
            m_bp = initialOffset;
            m_initialOffset = initialOffset;

            // With no data, c is seeded as though an 0xff byte had been read, and bytein then
            // takes its end-of-data branch.
            if (len == 0)
                c = 0xff << 16;
            else
                c = (uint)start[m_bp] << 16;
            
            // bytein sets ct to 7 or 8, so after the 7-bit shift ct is 0 or 1 and renormd fetches
            // a byte when it reaches 0.
            opj_mqc_bytein();
            c <<= 7;
            ct -= 7;
            a = 0x8000;
            return true;
        }

        /// <summary>
        /// Decode a symbol
        /// </summary>
        public int opj_mqc_decode()
        {
            uint c_qeval_shifted = ctxs[curctx].qeval << 16;

            int d;
            a -= ctxs[curctx].qeval;
            // If the top half of c is below qeval, the bit lies in the qeval-sized sub-interval;
            // otherwise c is moved past it and, when a is still at least 0x8000, the MPS is
            // returned without renormalising.
            if ((c >> 16) < ctxs[curctx].qeval)
            {
                d = opj_mqc_lpsexchange();
                opj_mqc_renormd();
            }
            else
            {
                c -= c_qeval_shifted;
                if ((a & 0x8000) == 0)
                {
                    d = opj_mqc_mpsexchange();
                    opj_mqc_renormd();
                }
                else
                {
                    d = (int)ctxs[curctx].mps;
                }
            }
            return d;
        }

        private void opj_mqc_byteout()
        {
            // When the carry bit 0x8000000 is set, it is added to the previous byte; if that byte
            // becomes 0xff, the carry is cleared and the next byte takes only 7 bits (c >> 20) so
            // no byte after 0xff carries a full 8.
            if ((m_bp - m_initialOffset) == -1)
            {
                m_bp++;
                start[m_bp] = (byte)(c >> 19);
                c &= 0x7ffff;
                ct = 8;
            }
            else if (start[m_bp] == 0xff)
            {
                m_bp++;
                start[m_bp] = (byte)(c >> 20);
                c &= 0xfffff;
                ct = 7;
            }
            else
            {
                if ((c & 0x8000000) == 0)
                {
                    m_bp++;
                    start[m_bp] = (byte)(c >> 19);
                    c &= 0x7ffff;
                    ct = 8;
                }
                else
                {
                    start[m_bp]++;
                    if (start[m_bp] == 0xff)
                    {
                        c &= 0x7ffffff;
                        m_bp++;
                        start[m_bp] = (byte)(c >> 20);
                        c &= 0xfffff;
                        ct = 7;
                    }
                    else
                    {
                        m_bp++;
                        start[m_bp] = (byte)(c >> 19);
                        c &= 0x7ffff;
                        ct = 8;
                    }
                }
            }
        }

        private void opj_mqc_renorme()
        {
            // Doubles a and c until a is at least 0x8000.
            do
            {
                a <<= 1;
                c <<= 1;
                ct--;

                if (ct == 0)
                    opj_mqc_byteout();
            }
            while ((a & 0x8000) == 0);
        }

        private void opj_mqc_codemps()
        {
            a -= ctxs[curctx].qeval;
            // Only when a falls below 0x8000 does the context move to nmps and renormalise; if a
            // is then smaller than qeval, the MPS takes the qeval-sized sub-interval instead.
            if ((a & 0x8000) == 0)
            {
                if (a < ctxs[curctx].qeval)
                {
                    a = ctxs[curctx].qeval;
                }
                else
                {
                    c += ctxs[curctx].qeval;
                }
                ctxs[curctx] = opj_mqc_state_t.mqc_states[ctxs[curctx].nmps];
                opj_mqc_renorme();
            }
            else
            {
                c += ctxs[curctx].qeval;
            }
        }

        private void opj_mqc_codelps()
        {
            // The LPS always takes the smaller of the two sub-intervals, then moves to nlps and
            // renormalises.
            a -= ctxs[curctx].qeval;
            if (a < ctxs[curctx].qeval)
            {
                c += ctxs[curctx].qeval;
            }
            else
            {
                a = ctxs[curctx].qeval;
            }

            ctxs[curctx] = opj_mqc_state_t.mqc_states[ctxs[curctx].nlps];
            opj_mqc_renorme();
        }

        private void opj_mqc_setbits()
        {
            // Sets the low 16 bits of c to ones and backs off by 0x8000 if that reaches c + a, so
            // the final value stays inside the coded interval.
            uint tempc = c + a;
            c |= 0xffff;
            if (c >= tempc)
                c -= 0x8000;
        }

        private int opj_mqc_mpsexchange()
        {
            int d;
            // When a is below qeval, the sub-interval left to the MPS is the smaller one, so the
            // decoded bit is the LPS.
            if (a < ctxs[curctx].qeval)
            {
                d = 1 - (int)ctxs[curctx].mps;
                ctxs[curctx] = opj_mqc_state_t.mqc_states[ctxs[curctx].nlps];
            }
            else
            {
                d = (int)ctxs[curctx].mps;
                ctxs[curctx] = opj_mqc_state_t.mqc_states[ctxs[curctx].nmps];
            }

            return d;
        }

        private int opj_mqc_lpsexchange()
        {
            int d;
            // a becomes qeval in both cases; when the qeval part was the larger one, it decodes as
            // the MPS.
            if (a < ctxs[curctx].qeval)
            {
                a = ctxs[curctx].qeval;
                d = (int)ctxs[curctx].mps;
                ctxs[curctx] = opj_mqc_state_t.mqc_states[ctxs[curctx].nmps];
            }
            else
            {
                a = ctxs[curctx].qeval;
                d = 1 - (int)ctxs[curctx].mps;
                ctxs[curctx] = opj_mqc_state_t.mqc_states[ctxs[curctx].nlps];
            }
            return d;
        }

        private void opj_mqc_bytein()
        {
            // At the end of data m_bp stays put and 0xff00 is added, so decoding past the end
            // reads ones.
            if ((m_bp - m_initialOffset) != m_length)
            {
                uint c;
                // The byte after the last one is read as 0xff.
                if ((m_bp - m_initialOffset + 1) != m_length)
                    c = start[m_bp + 1];
                else
                    c = 0xff;

                if (start[m_bp] == 0xff)
                {
                    // An 0xff followed by a byte above 0x8f is treated like the end of data;
                    // otherwise that byte has only 7 bits and is shifted by 9 instead of 8.
                    if (c > 0x8f)
                    {
                        this.c += 0xff00;
                        ct = 8;
                    }
                    else
                    {
                        m_bp++;
                        this.c += c << 9;
                        ct = 7;
                    }
                }
                else
                {
                    m_bp++;
                    this.c += c << 8;
                    ct = 8;
                }
            }
            else
            {
                c += 0xff00;
                ct = 8;
            }
        }

        private void opj_mqc_renormd()
        {
            do
            {
                // A byte is fetched before the shift once ct has run out.
                if (ct == 0)
                    opj_mqc_bytein();

                a <<= 1;
                c <<= 1;
                ct--;
            }
            while (a < 0x8000);
        }
    }
}
