/*
 * Holds one line of samples for the 1-D wavelet steps and runs the lifting on it. For decoding,
 * mem is first filled from a row or column that stores low-pass samples before high-pass ones,
 * spread to alternating slots by cas, then opj_dwt_decode_1 works on it in place. The static
 * forward steps work the same way on an interleaved array, which opj_dwt then splits. sn, dn and
 * cas must be set for each line's level before these calls, and the boundary helpers clamp
 * neighbour indices so the filters can read past either end of a band.
 */
namespace BitMiracle.OpenJpeg.NET.Internal
{
    internal class opj_dwt_t
    { 
        /// <summary>
        /// Scratch line needing at least sn+dn entries; opj_dwt gives its row and column instances
        /// the same array.
        /// </summary>
        public int[] mem;
        public int dn; /* number of elements in high pass band */
        public int sn; /* number of elements in low pass band */
        public int cas; /* 0 = start on even coord, 1 = start on odd coord */

        /**
        Fill l->mem with data by copying from array
        @param array : pointer to input buffer
        */
        public void opj_dwt_interleave_h(int[] a, int startIndex)
        {
            // Reads sn low samples and then dn high samples contiguously from startIndex and
            // places them in alternating slots. Example: cas 0, sn 3, dn 2 and input [L0 L1 L2 H0
            // H1] give [L0 H0 L1 H1 L2]; cas 1 swaps the slots.
            int i = 0;
            int cur_b = cas;
            int c = sn;
            while (c-- != 0)
            {
                mem[cur_b] = a[startIndex + i++];
                cur_b += 2;
            }
            i = sn;
            cur_b = 1 - cas;
            c = dn;
            while (c-- != 0)
            {
                mem[cur_b] = a[startIndex + i++];
                cur_b += 2;
            }
        }

        /**
        Fill l->mem with data by copying from array
        @param array : pointer to input buffer
        @param stride : stride in between copied values (in the input buffer)
        */
        public void opj_dwt_interleave_v(int[] a, int startIndex, int x)
        {
            // Same as the row case, except input samples are x apart and the high half starts sn
            // rows below startIndex.
            int i = 0;
            int cur_b = cas;

            for (int j = sn; j > 0; j--)
            {
                mem[cur_b] = a[startIndex + i];
                cur_b += 2;
                i += x;
            }
            i = sn * x;
            cur_b = 1 - cas;
            for (int j = dn; j > 0; j--)
            {
                mem[cur_b] = a[startIndex + i];
                cur_b += 2;
                i += x;
            }
        }

        public void opj_dwt_decode_1()
        {
            // cas 0 means low samples sit in even slots. First the update on the even slots is
            // undone using neighbouring high values, then the prediction on the odd slots is
            // undone using the restored low values, the reverse of opj_dwt_encode_1. A single low
            // sample with no high sample is left unchanged.
            if (cas == 0)
            {
                if (dn > 0 || sn > 1)
                {
                    for (int i = 0; i < sn; ++i)
                    {
                        // Sums are formed as uint and cast back before the shift; >> on an int is
                        // arithmetic, so (a+b+2)>>2 rounds down. Example: -3 and 0 give -1>>2 =
                        // -1.
                        uint d1c = (uint)(OPJ_D_(mem, dn, i - 1));
                        uint d1n = (uint)(OPJ_D_(mem, dn, i));
                        int j = (int)(d1c + d1n + 2) >> 2;
                        mem[2 * i] -= j;
                    }
                    for (int i = 0; i < dn; ++i)
                    {
                        uint s1 = (uint)(OPJ_S_(mem, sn, i));
                        uint s2 = (uint)(OPJ_S_(mem, sn, i + 1));
                        int j = (int)(s1 + s2) >> 1;
                        mem[2 * i + 1] += j;
                    }
                }
            }
            else 
            {
                // cas 1 means low samples sit in odd slots. A lone high sample is halved, undoing
                // the doubling in opj_dwt_encode_1; int division truncates toward zero.
                if (sn == 0 && dn == 1)
                {  /* NEW :  CASE ONE ELEMENT */
                    mem[0] /= 2;
                }
                else
                {
                    for (int i = 0; i < sn; ++i)
                    {
                        uint d1c = (uint)(OPJ_SS_(mem, dn, i));
                        uint d1n = (uint)(OPJ_SS_(mem, dn, i + 1));
                        int j = (int)(d1c + d1n + 2) >> 2;
                        mem[2 * i + 1] -= j;
                    }
                    for (int i = 0; i < dn; ++i)
                    {
                        uint s1 = (uint)(OPJ_DD_(mem, sn, i));
                        uint s2 = (uint)(OPJ_DD_(mem, sn, i - 1));
                        int j = (int)(s1 + s2) >> 1;
                        mem[2 * i] += j;
                    }
                }
            }
        }

        /** 
        Forward 5-3 wavelet transform in 1-D
        @param tmp Pointer to data buffer (int)
        @param sn Number of elements in the low pass band
        @param dn Number of elements in the high pass band
        @param cas Parity of the low pass band
        */
        public static void opj_dwt_encode_1(int[] a, int dn, int sn, int cas)
        {
            // Forward 5-3 lifting on an interleaved line: each odd (high) slot loses the floor
            // mean of its even neighbours, then each even (low) slot gains a rounded quarter of
            // the neighbouring high values. Example: [4 6 8] gives a high value of 6-((4+8)>>1) =
            // 0.
            if (cas == 0)
            {
                if (dn > 0 || sn > 1)
                { /* NEW :  CASE ONE ELEMENT */
                    for (int i = 0; i < dn; ++i)
                    {
                        uint s1 = (uint)(OPJ_S_(a, sn, i));
                        uint s2 = (uint)(OPJ_S_(a, sn, i + 1));
                        int v = (int)(s1 + s2) >> 1;
                        a[2 * i + 1] -= v; /* d[i] = x[2*i+1] - ((s1 + s2) >> 1); */
                    }
                    for (int i = 0; i < sn; ++i)
                    {
                        uint d1c = (uint)(OPJ_D_(a, dn, i - 1));
                        uint d1n = (uint)(OPJ_D_(a, dn, i));
                        int v = (int)(d1c + d1n + 2) >> 2;
                        a[2 * i] += v; /* s[i] = x[2*i] + ((tmp[i-1]+tmp[i]+2)>>2); */
                    }
                }
            }
            else 
            {
                // With low samples in odd slots the roles swap; a single high sample with no low
                // sample is doubled.
                if (sn == 0 && dn == 1)
                {  /* NEW :  CASE ONE ELEMENT */
                    a[0] *= 2;
                }
                else
                {
                    for (int i = 0; i < dn; ++i)
                    {
                        uint s1 = (uint)(OPJ_DD_(a, sn, i));
                        uint s2 = (uint)(OPJ_DD_(a, sn, i - 1));
                        int v = (int)(s1 + s2) >> 1;
                        a[2 * i] -= v; /*d[i] = x[2*i] - ((s1 + s2) >> 1); */
                    }
                    for (int i = 0; i < sn; ++i)
                    {
                        uint d1c = (uint)(OPJ_SS_(a, dn, i));
                        uint d1n = (uint)(OPJ_SS_(a, dn, i + 1));
                        int v = (int)(d1c + d1n + 2) >> 2;
                        a[2 * i + 1] += v; /*s[i] = x[2*i+1] + ((tmp[i-1]+tmp[i]+2)>>2); */
                    }
                }
            }
        }

        /** 
        Forward 9-7 wavelet transform in 1-D
        @param tmp : pointer to data buffer (int)
        @param sn : number of elements in the low pass band
        @param dn : number of elements in the high pass band
        @param cas : parity of the low pass band
        */
        public static void opj_dwt_encode_1_real(int[] a, int dn, int sn, int cas)
        {
            // Forward 9-7 transform in fixed point: two predict and update pairs on the odd and
            // even slots, each using clamped neighbours and opj_int_fix_mul, then a final scaling
            // of the high and low slots.
            if (cas == 0)
            {
                if (dn > 0 || sn > 1)
                { /* NEW :  CASE ONE ELEMENT */
                    for (int i = 0; i < dn; ++i)
                    {
                        int a1 = OPJ_S_(a, sn, i);
                        int a2 = OPJ_S_(a, sn, i + 1);
                        int v = opj_intmath.opj_int_fix_mul(a1 + a2, 12993);
                        a[2 * i + 1] -= v;
                    }
                    for (int i = 0; i < sn; ++i)
                    {
                        int a1 = OPJ_D_(a, dn, i - 1);
                        int a2 = OPJ_D_(a, dn, i);
                        int v = opj_intmath.opj_int_fix_mul(a1 + a2, 434);
                        a[2 * i] -= v;
                    }

                    for (int i = 0; i < dn; ++i)
                    {
                        int a1 = OPJ_S_(a, sn, i);
                        int a2 = OPJ_S_(a, sn, i + 1);
                        int v = opj_intmath.opj_int_fix_mul(a1 + a2, 7233);
                        a[2 * i + 1] += v;
                    }
                    for (int i = 0; i < sn; ++i)
                    {
                        int a1 = OPJ_D_(a, dn, i - 1);
                        int a2 = OPJ_D_(a, dn, i);
                        int v = opj_intmath.opj_int_fix_mul(a1 + a2, 3633);
                        a[2 * i] += v;
                    }

                    for (int i = 0; i < dn; ++i)
                        a[2 * i + 1] = opj_intmath.opj_int_fix_mul(a[2 * i + 1], 5038);
                    for (int i = 0; i < sn; ++i)
                        a[2 * i] = opj_intmath.opj_int_fix_mul(a[2 * i], 6659);
                }
            }
            else
            {
                // With odd-start parity the same steps run with the slot roles swapped; they are
                // skipped only when there is no low sample and at most one high sample.
                if (sn > 0 || dn > 1)
                { /* NEW :  CASE ONE ELEMENT */
                    for (int i = 0; i < dn; ++i)
                    {
                        int a1 = OPJ_DD_(a, sn, i);
                        int a2 = OPJ_DD_(a, sn, i - 1);
                        int v = opj_intmath.opj_int_fix_mul(a1 + a2, 12993);
                        a[2 * i] -= v;
                    }
                    for (int i = 0; i < sn; ++i)
                    {
                        int a1 = OPJ_SS_(a, dn, i);
                        int a2 = OPJ_SS_(a, dn, i + 1);
                        int v = opj_intmath.opj_int_fix_mul(a1 + a2, 434);
                        a[2 * i + 1] -= v;
                    }

                    for (int i = 0; i < dn; ++i)
                    {
                        int a1 = OPJ_DD_(a, sn, i);
                        int a2 = OPJ_DD_(a, sn, i - 1);
                        int v = opj_intmath.opj_int_fix_mul(a1 + a2, 7233);
                        a[2 * i] += v;
                    }
                    for (int i = 0; i < sn; ++i)
                    {
                        int a1 = OPJ_SS_(a, dn, i);
                        int a2 = OPJ_SS_(a, dn, i + 1);
                        int v = opj_intmath.opj_int_fix_mul(a1 + a2, 3633);
                        a[2 * i + 1] += v;
                    }

                    for (int i = 0; i < dn; ++i)
                        a[2 * i] = opj_intmath.opj_int_fix_mul(a[2 * i], 5038);
                    for (int i = 0; i < sn; ++i)
                        a[2 * i + 1] = opj_intmath.opj_int_fix_mul(a[2 * i + 1], 6659);
                }
            }
        }

        /// <summary>
        /// Reads low sample i from even slot 2i. An index below 0 clamps to the first sample and
        /// one at or past sn clamps to the last (slot 2sn-2). Example: sn 3 and i 3 read a[4].
        /// </summary>
        private static int OPJ_S_(int[] a, int sn, int i)
        {
            return (i < 0) ? a[0] : ((i >= sn) ? a[2 * sn - 2] : (a[i * 2]));
        }

        /// <summary>
        /// Reads high sample i from odd slot 2i+1, clamped to the first and last of the dn samples.
        /// </summary>
        private static int OPJ_D_(int[] a, int dn, int i)
        {
            return (i < 0) ? a[1] : ((i >= dn) ? a[2 * dn - 1] : (a[1 + i * 2]));
        }

        /// <summary>
        /// Even-slot reader bounded by dn, used when cas is 1 and the high samples sit in even
        /// slots.
        /// </summary>
        private static int OPJ_SS_(int[] a, int dn, int i)
        {
            return (i < 0) ? a[0] : ((i >= dn) ? a[2 * dn - 2] : (a[i * 2]));
        }

        /// <summary>
        /// Odd-slot reader bounded by sn, used when cas is 1 and the low samples sit in odd slots.
        /// </summary>
        private static int OPJ_DD_(int[] a, int sn, int i)
        {
            return (i < 0) ? a[1] : ((i >= sn) ? a[2 * sn - 1] : (a[1 + i * 2]));
        }
    }
}
