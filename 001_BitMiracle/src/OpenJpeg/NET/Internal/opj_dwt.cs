/*
 * Runs 2-D discrete wavelet transforms of a tile component in place on tilec.data, in the
 * reversible integer 5-3 form and the irreversible 9-7 form, and supplies per-subband gains, norms
 * and quantization step sizes. Forward transforms go from the finest resolution to the coarsest,
 * each level filtering columns and then rows through a scratch line and splitting low and high
 * samples apart. Inverse transforms go from coarse to fine, filtering rows and then columns. The
 * 1-D lifting lives in opj_dwt_t, or in opj_v4dwt_t for the inverse 9-7 path, which this class
 * drives by setting sn, dn and cas for each level.
 */
using System; 

namespace BitMiracle.OpenJpeg.NET.Internal
{
    internal class opj_dwt
    {
        /** 
        Forward 5-3 wavelet transform in 2-D.
        Apply a reversible DWT transform to a component of an image.
        @param tilec Tile component information (the data are stored in tile-component)
        */
        public static bool opj_dwt_encode(opj_tcd_tilecomp_t tilec)
        {
            // The false flag selects the integer 5-3 step, opj_dwt_t.opj_dwt_encode_1.
            return opj_dwt_encode_procedure(tilec, false);
        }

        /** 
        Inverse 5-3 wavelet transform in 2-D.
        Apply a reversible inverse DWT transform to a component of an image.
        @param tilec Tile component information (the data are stored in tile-component)
        @param numres Number of resolution levels to decode
        */
        public static bool opj_dwt_decode(opj_tcd_tilecomp_t tilec, uint numres)
        {
            // numres counts levels including the coarsest one; a numres of 1 leaves the data
            // untouched.
            return opj_dwt_decode_tile(tilec, numres);
        }

        /** 
        Get the gain of a subband for the reversible 5-3 DWT.
        @param orient Number that identifies the subband (0->LL, 1->HL, 2->LH, 3->HH)
        @return Returns 0 if orient = 0 returns 1 if orient = 1 or 2 and returns 2 if orient = 3
        */
        public static uint opj_dwt_getgain(uint orient)
        {
            // The step-size code uses this value as a power-of-two exponent; any orient of 3 or
            // more also yields 2.
            if (orient == 0)
                return 0;
            if (orient == 1 || orient == 2)
                return 1;

            return 2;
        }

        /** 
        Get the norm of a wavelet function of a subband at a specified level for the reversible 5-3 DWT.
        @param level Level of the wavelet function
        @param orient Number that identifies the subband (0->LL, 1->HL, 2->LH, 3->HH)
        @return Returns the norm of the wavelet function
        */
        public static double opj_dwt_getnorm(uint level, uint orient)
        {
            // Indexed by orient first and level second; row 0 holds ten levels and rows 1 to 3
            // hold nine, which sets the valid level range for each orient.
            return opj_dwt_norms[orient][level];
        }

        /// <summary>
        /// Rows follow orient 0 to 3 (LL, HL, LH, HH) and columns follow level; the HL and LH rows
        /// are identical.
        /// </summary>
        private static double[][] opj_dwt_norms = new double[][] 
        { 
            new double[] {1, 1.500, 2.750, 5.375, 10.68, 21.34, 42.67, 85.33, 170.7, 341.3},
            new double[] {1.038, 1.592, 2.919, 5.703, 11.33, 22.64, 45.25, 90.48, 180.9},
            new double[] {1.038, 1.592, 2.919, 5.703, 11.33, 22.64, 45.25, 90.48, 180.9},
            new double[] {0.7186, 0.9218, 1.586, 3.043, 6.019, 12.01, 24.00, 47.97, 95.93}
        };

        /** 
        Forward 9-7 wavelet transform in 2-D.
        Apply an irreversible DWT transform to a component of an image.
        @param tilec Tile component information (the data are stored in tile-component)
        */
        public static bool opj_dwt_encode_real(opj_tcd_tilecomp_t tilec)
        {
            // The true flag selects the fixed-point 9-7 step, opj_dwt_t.opj_dwt_encode_1_real.
            return opj_dwt_encode_procedure(tilec, true);
        }

        /** 
        Inverse 9-7 wavelet transform in 2-D.
        Apply an irreversible inverse DWT transform to a component of an image.
        @param tilec Tile component information (the data are stored in tile-component)
        @param numres Number of resolution levels to decode
        */
        public static bool opj_dwt_decode_real(opj_tcd_tilecomp_t tilec, uint numres)
        {
            // Starts at the coarsest resolution, whose width and height become the low-pass counts
            // when the next level is rebuilt.
            uint res = 0;
            opj_tcd_resolution_t tr = tilec.resolutions[res];
            uint rw = (uint)(tr.x1 - tr.x0), rh = (uint)(tr.y1 - tr.y0);

            uint w = (uint)(tilec.x1 - tilec.x0);

            // h and v share one array of four-lane items, sized to the largest resolution side
            // plus five, so one row or column pass can carry four lines at once.
            opj_v4dwt_t h = new opj_v4dwt_t();
            h.wavelet = new opj_v4dwt_t.WaveletItem[opj_dwt_max_resolution(tilec.resolutions, numres) + 5];
            for (int ii = 0; ii < h.wavelet.Length; ++ii)
                h.wavelet[ii] = new opj_v4dwt_t.WaveletItem();

            opj_v4dwt_t v = new opj_v4dwt_t();
            v.wavelet = h.wavelet;

            // BlockCopy moves raw bytes, not numeric values, so this path reads tilec.data as
            // float bit patterns and writes its results back the same way at the end.
            float[] tiledp = new float[tilec.data.Length];
            Buffer.BlockCopy(tilec.data, 0, tiledp, 0, tiledp.Length * sizeof(float));
            // Runs numres-1 times, each pass rebuilding resolution res from res-1; with numres 1
            // it goes straight to the copy-back.
            while (--numres != 0)
            {
                int tiledpIndex = 0;
                // i starts as the sample count of the whole tile and drops by 4*w per block, so it
                // tracks the samples from the current row to the end of the tile; it is passed to
                // the interleave call.
                uint i = (uint)((tilec.x1 - tilec.x0) * (tilec.y1 - tilec.y0));
                h.sn = (int)rw;
                v.sn = (int)rh;

                ++res;
                tr = tilec.resolutions[res];
                rw = (uint)(tr.x1 - tr.x0);
                rh = (uint)(tr.y1 - tr.y0);

                // Example: a previous width of 5, a new width of 10 and an odd x0 give sn 5, dn 5
                // and cas 1, so low samples land on odd positions.
                h.dn = (int)rw - h.sn;
                h.cas = tr.x0 % 2;

                // Horizontal pass over four rows at a time, one row per lane; a 10-row resolution
                // runs this loop twice and leaves 2 rows for the remainder block.
                for (int j = (int)rh; j > 3; j -= 4)
                {
                    h.opj_v4dwt_interleave_h(tiledp, tiledpIndex, (int)w, (int)i);
                    h.opj_v4dwt_decode();

                    // The four lanes return to four consecutive rows at column k, stepping by the
                    // tile width w, not by rw.
                    int k = (int)rw;
                    while (--k >= 0)
                    {
                        int l = k, index = tiledpIndex + k;
                        opj_v4dwt_t.WaveletItem waveletItem = h.wavelet[l + 0];
                        tiledp[index] = waveletItem.First;
                        index += (int)w;
                        tiledp[index] = waveletItem.Second;
                        index += (int)w;
                        tiledp[index] = waveletItem.Third;
                        index += (int)w;
                        tiledp[index] = waveletItem.Fourth;
                    }
                    tiledpIndex += (int)w * 4;
                    i -= w * 4;
                }

                // Handles the last one to three rows; only lanes that map to real rows are written
                // back.
                if ((rh & 3) != 0)
                {
                    int l_rh = (int)rh & 3;
                    h.opj_v4dwt_interleave_h(tiledp, tiledpIndex, (int)w, (int)i);
                    h.opj_v4dwt_decode();

                    int k = (int)rw;
                    while (--k >= 0)
                    {
                        opj_v4dwt_t.WaveletItem waveletItem = h.wavelet[k + 0];

                        if (l_rh > 2)
                            tiledp[tiledpIndex + k + (int)w * 2] = waveletItem.Third;
                        if (l_rh > 1)
                            tiledp[tiledpIndex + k + (int)w * 1] = waveletItem.Second;
                        tiledp[tiledpIndex + k + (int)w * 0] = waveletItem.First;
                    }
                }

                v.dn = (int)rh - v.sn;
                v.cas = tr.y0 % 2;

                tiledpIndex = 0;
                // Vertical pass over four adjacent columns per block, one column per lane, written
                // back row by row at stride w.
                for (int j = (int)rw; j > 3; j -= 4)
                {
                    v.opj_v4dwt_interleave_v(tiledp, tiledpIndex, (int)w, 4);
                    v.opj_v4dwt_decode();

                    for (uint k = 0; k < rh; ++k)
                    {
                        uint l = k;
                        int index = (int)(tiledpIndex + (int)(k * w));
                        opj_v4dwt_t.WaveletItem waveletItem = v.wavelet[l + 0];

                        tiledp[index++] = waveletItem.First;
                        tiledp[index++] = waveletItem.Second;
                        tiledp[index++] = waveletItem.Third;
                        tiledp[index++] = waveletItem.Fourth;
                    }

                    tiledpIndex += 4;
                }

                // Handles the last one to three columns, again writing back only the lanes that
                // are real columns.
                if ((rw & 3) != 0)
                {
                    int l_rw = (int)rw & 3;
                    v.opj_v4dwt_interleave_v(tiledp, tiledpIndex, (int)w, (int)l_rw);
                    v.opj_v4dwt_decode();

                    for (uint k = 0; k < rh; ++k)
                    {
                        int index = (int)(tiledpIndex + (int)(k * w));
                        opj_v4dwt_t.WaveletItem waveletItem = v.wavelet[(int)k];
                        tiledp[index] = waveletItem.First;
                        if (l_rw > 1)
                            tiledp[index + 1] = waveletItem.Second;
                        if (l_rw > 2)
                            tiledp[index + 2] = waveletItem.Third;
                    }
                }
            }

            // Writes the float bits back into the int array in place.
            Buffer.BlockCopy(tiledp, 0, tilec.data, 0, tiledp.Length * sizeof(float));
            return true;
        }

        /** 
        Get the gain of a subband for the irreversible 9-7 DWT.
        @param orient Number that identifies the subband (0->LL, 1->HL, 2->LH, 3->HH)
        @return Returns 0 for all subbeands since we are using Mallat's algorithm.
        */
        public static uint opj_dwt_getgain_real(uint orient)
        {
            // Returns 0 for every orient.
            return 0;
        }

        /// <summary>
        /// Same layout as opj_dwt_norms: rows by orient, columns by level, ten entries for LL and
        /// nine for the other rows.
        /// </summary>
        private static double[][] opj_dwt_norms_real = new double[][] 
        {
            new double[] {1, 1.965, 4.177, 8.403, 16.90, 33.84, 67.69, 135.3, 270.6, 540.9 },
            new double[] {2.022, 3.989, 8.355, 17.04, 34.27, 68.63, 137.3, 274.6, 549.0 },
            new double[] {2.022, 3.989, 8.355, 17.04, 34.27, 68.63, 137.3, 274.6, 549.0 },
            new double[] {2.080, 3.865, 8.307, 17.18, 34.71, 69.59, 139.3, 278.6, 557.2 }
        };

        /** 
        Get the norm of a wavelet function of a subband at a specified level for the irreversible 9-7 DWT
        @param level Level of the wavelet function
        @param orient Band of the wavelet function
        @return Returns the norm of the wavelet function
        */
        public static double opj_dwt_getnorm_real(uint level, uint orient)
        {
            // The level must stay within the row for the given orient: below ten for orient 0,
            // below nine otherwise.
            return opj_dwt_norms_real[orient][level];
        }

        /** 
        Explicit calculation of the Quantization Stepsizes
        @param tccp Tile-component coding parameters
        @param prec Precint analyzed
        */
        public static void opj_dwt_calc_explicit_stepsizes(opj_tccp_t tccp, uint prec)
        {
            // Walks all 3*numresolutions-2 subbands: band 0 is the LL band of resolution 0, and
            // each later resolution adds three bands. Example with numresolutions 3: band 4 gives
            // resno 2, orient 1 and level 0.
            for (uint bandno = 0; bandno < 3 * tccp.numresolutions - 2; bandno++)
            {
                uint resno = (bandno == 0) ? 0 : (bandno - 1) / 3 + 1;
                uint orient = (bandno == 0) ? 0 : ((bandno - 1) % 3 + 1);
                uint level = tccp.numresolutions - 1 - resno;

                int gain;
                // A non-zero qmfbid gets the per-orient gain (LL 0, HL and LH 1, HH 2), while
                // qmfbid 0 gets 0 throughout. The gain enters both the step numerator and the
                // numbps passed on below.
                if (tccp.qmfbid != 0)
                {
                    switch (orient)
                    {
                        case 0:
                            gain = 0;
                            break;
                        case 1:
                        case 2:
                            gain = 1;
                            break;
                        default:
                            gain = 2;
                            break;
                    }
                }
                else
                { 
                    gain = 0;
                }

                double stepsize;
                // With qntsty 0 the step is one unit; otherwise it is 2^gain divided by the norm
                // from the 9-7 table for this orient and level.
                if (tccp.qntsty == 0)
                {
                    stepsize = 1;
                }
                else
                {
                    double norm = opj_dwt_norms_real[orient][level];
                    stepsize = 1 << gain;
                    stepsize = (stepsize / norm);
                }

                // The step is scaled by 8192 (2^13) into an integer, and opj_dwt_encode_stepsize
                // removes that scale by subtracting 13 from the exponent. tccp.stepsizes must hold
                // an entry for every band index.
                opj_dwt_encode_stepsize((int)Math.Floor(stepsize * 8192.0), (int)(prec + gain), tccp.stepsizes[(int)bandno]);
            }
        }

        /// <summary>
        /// Splits an interleaved line: samples at cas, cas+2 and so on fill the first sn slots of b
        /// from bIndex, and samples at 1-cas, 3-cas and so on follow them. Example: cas 0, sn 3, dn
        /// 2 and a = [L0 H0 L1 H1 L2] give [L0 L1 L2 H0 H1].
        /// </summary>
        private static void opj_dwt_deinterleave_h(int[] a, int[] b, int bIndex, int dn, int sn, int cas)
        {
            int i = 0;
            int j = cas;
            for (int k = 0; k < sn; ++k)
            {
                b[bIndex + i] = a[j];
                i++;
                j += 2;
            }

            i = sn;
            j = 1 - cas;
            for (int k = 0; k < dn; ++k)
            {
                b[bIndex + i] = a[j];
                i++;
                j += 2;
            }
        }

        /// <summary>
        /// Same split for a column: output positions step by the row width x, and the high half
        /// starts sn rows down.
        /// </summary>
        private static void opj_dwt_deinterleave_v(int[] a, int[] b, int bIndex, int dn, int sn, int x, int cas)
        {
            int count = sn;
            int i = 0;
            int j = cas;
            while (count-- != 0)
            {
                b[bIndex + i] = a[j];
                i += x;
                j += 2;
            }

            i = sn * x;
            j = 1 - cas;

            count = dn;
            while (count-- != 0)
            {
                b[bIndex + i] = a[j];
                i += x;
                j += 2;
            }
        }

        /// <summary>
        /// Packs a step as an 11-bit mantissa and an exponent. p is floor(log2) minus 13, undoing
        /// the 8192 scale. The step is shifted so its top bit lands at bit 11, and masking with
        /// 0x7ff drops that bit. Example: a unit step of 8192 gives p 0 and n -2, so the mantissa
        /// is 8192&gt;&gt;2 = 2048 masked to 0 and the exponent is numbps.
        /// </summary>
        private static void opj_dwt_encode_stepsize(int stepsize, int numbps, opj_stepsize_t bandno_stepsize)
        {
            int p = opj_intmath.opj_int_floorlog2(stepsize) - 13;
            int n = 11 - opj_intmath.opj_int_floorlog2(stepsize);
            bandno_stepsize.mant = ((n < 0 ? stepsize >> -n : stepsize << n) & 0x7ff);
            bandno_stepsize.expn = numbps - p;
        }

        /// <summary>
        /// Inverse 5-3 transform: for each level from coarse to fine, every row is interleaved,
        /// lifted and copied back, and then every column.
        /// </summary>
        private static bool opj_dwt_decode_tile(opj_tcd_tilecomp_t tilec, uint numres)
        {
            if (numres == 1)
                return true;

            uint res = 0;
            opj_tcd_resolution_t tr = tilec.resolutions[res];
            uint rw = (uint)(tr.x1 - tr.x0), rh = (uint)(tr.y1 - tr.y0);

            uint w = (uint)(tilec.x1 - tilec.x0);

            opj_dwt_t h = new opj_dwt_t();
            // Scratch line sized to the largest width or height among resolutions 1 to numres-1; h
            // and v share it because the row and column passes run one after the other.
            h.mem = new int[opj_dwt_max_resolution(tilec.resolutions, numres)];

            opj_dwt_t v = new opj_dwt_t();
            v.mem = h.mem;

            while (--numres != 0)
            {
                ++res;
                tr = tilec.resolutions[res];

                // Low-pass counts come from the coarser resolution's size, so they are read before
                // rw and rh are updated.
                h.sn = (int)rw;
                v.sn = (int)rh;

                rw = (uint)(tr.x1 - tr.x0);
                rh = (uint)(tr.y1 - tr.y0);

                h.dn = (int)rw - h.sn;
                h.cas = tr.x0 % 2;

                for (uint j = 0; j < rh; ++j)
                {
                    h.opj_dwt_interleave_h(tilec.data, (int)(j * w));
                    h.opj_dwt_decode_1();
                    // BlockCopy offsets and lengths are in bytes, hence the sizeof(int) factors.
                    Buffer.BlockCopy(h.mem, 0, tilec.data, (int)(j * w) * sizeof(int), (int)rw * sizeof(int));
                }

                v.dn = (int)rh - v.sn;
                v.cas = tr.y0 % 2;

                for (uint j = 0; j < rw; ++j)
                {
                    v.opj_dwt_interleave_v(tilec.data, (int)j, (int)w);
                    v.opj_dwt_decode_1();

                    for (uint k = 0; k < rh; ++k)
                        tilec.data[k * w + j] = v.mem[k];
                }
            }

            return true;
        }

        private static bool opj_dwt_encode_procedure(opj_tcd_tilecomp_t tilec, bool encodeReal)
        {
            // Picks the 1-D forward step once; both candidates have the (a, dn, sn, cas) shape of
            // encodeFunction.
            encodeFunction encode = null;
            if (encodeReal)
                encode = opj_dwt_t.opj_dwt_encode_1_real;
            else
                encode = opj_dwt_t.opj_dwt_encode_1;

            int w = tilec.x1 - tilec.x0;
            // l starts at the finest resolution; cur_res is the next coarser one, and its size
            // sets how many low-pass samples each line keeps.
            int l = (int)tilec.numresolutions - 1;
            int[] a = tilec.data;
            opj_tcd_resolution_t bandPtr = tilec.resolutions[l];
            // cur_res_ptr is unsigned, so going below 0 wraps to a huge value and the bounds check
            // yields null. With one resolution the loop never runs; otherwise null appears only
            // after the last pass.
            uint cur_res_ptr = (uint)(l - 1);
            opj_tcd_resolution_t cur_res = (cur_res_ptr < tilec.resolutions.Length) ? tilec.resolutions[cur_res_ptr] : null;
            uint max = opj_dwt_max_resolution(tilec.resolutions, tilec.numresolutions);
            int[] l_data = new int[max];

            // Each pass transforms the bandPtr region, columns first and then rows, the reverse of
            // the row-then-column order in the decoders.
            while (l-- != 0)
            {
                int j, k;
                int rw = bandPtr.x1 - bandPtr.x0;
                int rh = bandPtr.y1 - bandPtr.y0;
                int rw1 = cur_res.x1 - cur_res.x0;
                int rh1 = cur_res.y1 - cur_res.y0;
                int cas_row = bandPtr.x0 & 1;
                int cas_col = bandPtr.y0 & 1;
                // Vertical split: the cur_res height gives the low-pass rows and the rest are
                // high-pass; the parity of y0 sets cas.
                int sn = rh1;
                int dn = rh - rh1;

                for (j = 0; j < rw; ++j)
                {
                    // Column j is gathered into the scratch line at stride w, filtered, then
                    // scattered back with the low samples on top.
                    for (k = 0; k < rh; ++k)
                        l_data[k] = a[j + k * w];

                    encode(l_data, dn, sn, cas_col);
                    opj_dwt_deinterleave_v(l_data, a, j, dn, sn, w, cas_col);
                }

                sn = rw1;
                dn = rw - rw1;
                
                for (j = 0; j < rh; j++)
                {
                    for (k = 0; k < rw; ++k)
                        l_data[k] = a[j * w + k];

                    encode(l_data, dn, sn, cas_row);
                    opj_dwt_deinterleave_h(l_data, a, j * w, dn, sn, cas_row);
                }

                // The next pass works on the low-pass corner just produced, which has the size of
                // cur_res.
                bandPtr = cur_res;
                --cur_res_ptr;
                cur_res = (cur_res_ptr < tilec.resolutions.Length) ? tilec.resolutions[cur_res_ptr] : null;
            }

            return true;
        }

        /// <summary>
        /// Returns the largest width or height among resolutions 1 to i-1; resolution 0 is never
        /// checked. Example: i = 3 checks only resolutions 1 and 2.
        /// </summary>
        private static uint opj_dwt_max_resolution(opj_tcd_resolution_t[] resolutions, uint i)
        {
            uint mr = 0;
            uint w;

            uint p = 0;
            while (--i != 0)
            {
                ++p;
                opj_tcd_resolution_t res = resolutions[p];
                w = (uint)(res.x1 - res.x0);
                if (mr < w)
                    mr = w;
                w = (uint)(res.y1 - res.y0);
                if (mr < w)
                    mr = w;
            }
            return mr;
        }

        /// <summary>
        /// Shared shape of the 5-3 and 9-7 forward 1-D steps, so opj_dwt_encode_procedure can
        /// switch between them.
        /// </summary>
        private delegate void encodeFunction(int[] a, int dn, int sn, int cas);
    }
}
