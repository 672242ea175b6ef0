using System;

namespace BitMiracle.OpenJpeg.NET.Internal
{
    /// <summary>
    /// Coding parameters for the whole image, with per-tile settings in tcps and the PPM
    /// packet-header data merged from the main header.
    /// </summary>
    internal class opj_cp_t 
    { 
        public ushort rsiz; 
        /** XTOsiz */ 
        public uint tx0; 
        /** YTOsiz */ 
        public uint ty0; 
        /** XTsiz */ 
        public uint tdx; 
        /** YTsiz */ 
        public uint tdy; 
        /** comment */ 
        public byte[] comment;
        /** number of tiles in width */ 
        public uint tw; 
        /** number of tiles in height*/ 
        public uint th; 
        /** number of ppm markers (reserved) */
        public uint ppm_markers_count;
        /** ppm markers data (table indexed by Zppm) */
        public opj_ppx[] ppm_markers;
        /** packet header store there for futur use in t2_decode_packet */
        public byte[] ppm_data;
        /// <summary>
        /// Offset of the unread part of ppm_data. The merge resets it to 0.
        /// </summary>
        public int ppm_data_offset;
        /** size of the ppm data*/
        public uint ppm_len;
        /** packet header store there for futur use in t2_decode_packet */
        public byte[] ppm_buffer;
        /** size of the ppm data*/
        public uint ppm_data_size;
        /** Tile coding parameters   */ 
        public opj_tcp_t[] tcps; 
        /** flag to indicate if the PPM marker has been read */
        public uint ppm;
        public uint m_is_decoder;
        /** decoding parameters. */
        public opj_decoding_param_t m_dec = new opj_decoding_param_t();
        /** encoding parameters */
        public opj_encoding_param_t m_enc = new opj_encoding_param_t();

        /**
        * Virtually merges the PPM markers that were read within the main header.
        *
        * @param p_manager    the user event manager.
        */
        public bool opj_j2k_merge_ppm(opj_event_mgr_t p_manager)
        {
            // The method makes two passes over the markers. The first pass sums every Nppm length
            // and checks that the chained blocks fit. The second pass copies the packet-header
            // bytes into one buffer of that size, leaving out the 4-byte Nppm fields.
            uint l_ppm_data_size, l_N_ppm_remaining;

            /* preconditions */
            if (ppm == 0)
                return true;

            l_ppm_data_size = 0;
            l_N_ppm_remaining = 0;

            /* first read size */
            for (uint i = 0; i < ppm_markers_count; ++i)
            {
                // Markers with null data are skipped, so gaps in Zppm are accepted.
                if (ppm_markers[i].m_data != null)
                { 
                    /* standard doesn't seem to require contiguous Zppm */
                    uint l_N_ppm = ppm_markers[i].m_data_size;
                    uint l_data_size = l_N_ppm;

                    uint src_index = 0;
                    // Bytes still owed to an Nppm block started in an earlier marker are taken
                    // first. A whole marker can be continuation data.
                    if (l_N_ppm_remaining >= l_data_size)
                    {
                        l_N_ppm_remaining -= l_data_size;
                        l_data_size = 0;
                    }
                    else
                    {
                        src_index += l_N_ppm_remaining;
                        l_data_size -= l_N_ppm_remaining;
                        l_N_ppm_remaining = 0;
                    }
                    
                    if (l_data_size > 0)
                    {
                        do
                        {
                            /* read Nppm */
                            if (l_data_size < 4)
                            {
                                p_manager.opj_error_msg("Not enough bytes to read Nppm\n");
                                return false;
                            }

                            // Example: a 20-byte marker whose first Nppm is 10 uses 4 + 10 bytes.
                            // A second Nppm is then read from the remaining 6 bytes.
                            uint l_N_ppm_i = opj_stream_t.opj_read4bytes(ppm_markers[i].m_data, (int)src_index);
                            src_index += 4;
                            l_data_size -= 4;
                            l_ppm_data_size += l_N_ppm_i;
                            
                            if (l_data_size >= l_N_ppm_i)
                            {
                                l_data_size -= l_N_ppm_i;
                                src_index += l_N_ppm_i;
                            }
                            else
                            {
                                // The block runs past this marker. The rest is expected at the
                                // start of the next marker that has data.
                                l_N_ppm_remaining = l_N_ppm_i - l_data_size;
                                l_data_size = 0;
                            }
                        } while (l_data_size > 0);
                    }
                }
            }

            // Bytes still owed after the last marker mean the Nppm values claim more data than
            // exists.
            if (l_N_ppm_remaining != 0)
            {
                p_manager.opj_error_msg("Corrupted PPM markers\n");
                return false;
            }

            // The size is the sum of the Nppm values only, because the Nppm fields themselves are
            // not copied.
            ppm_buffer = new byte[l_ppm_data_size / 1];
            ppm_len = l_ppm_data_size;
            uint ppm_data_index = 0;
            l_N_ppm_remaining = 0;

            /* second read them */
            for (uint i = 0; i < ppm_markers_count; ++i)
            {
                if (ppm_markers[i].m_data != null)
                {
                    /* standard doesn't seem to require contiguous Zppm */
                    uint l_data_size = ppm_markers[i].m_data_size;
                    byte[] l_data = ppm_markers[i].m_data;
                    uint src_index = 0; 

                    // These rules must match the first pass exactly, so that the copies fill
                    // ppm_buffer up to ppm_len.
                    if (l_N_ppm_remaining >= l_data_size)
                    {
                        System.Buffer.BlockCopy(l_data, (int)src_index, ppm_buffer, (int)ppm_data_index, (int)l_data_size);
                        ppm_data_index += l_data_size;
                        l_N_ppm_remaining -= l_data_size;
                        l_data_size = 0;
                    }
                    else
                    {
                        System.Buffer.BlockCopy(l_data, (int)src_index, ppm_buffer, (int)ppm_data_index, (int)l_N_ppm_remaining);
                        ppm_data_index += l_N_ppm_remaining;
                        src_index += l_N_ppm_remaining;
                        l_data_size -= l_N_ppm_remaining;
                        l_N_ppm_remaining = 0;
                    }
                    
                    if (l_data_size > 0)
                    {
                        do
                        {
                            uint l_N_ppm_i;

                            /* read Nppm */
                            if (l_data_size < 4)
                            {
                                p_manager.opj_error_msg("Not enough bytes to read Nppm\n");
                                return false;
                            }
                            l_N_ppm_i = opj_stream_t.opj_read4bytes(l_data, (int)src_index);
                            src_index += 4;
                            l_data_size -= 4;

                            if (l_data_size >= l_N_ppm_i)
                            {
                                System.Buffer.BlockCopy(l_data, (int)src_index, ppm_buffer, (int)ppm_data_index, (int)l_N_ppm_i);
                                ppm_data_index += l_N_ppm_i;
                                l_data_size -= l_N_ppm_i;
                                src_index += l_N_ppm_i;
                            }
                            else
                            {
                                System.Buffer.BlockCopy(l_data, (int)src_index, ppm_buffer, (int)ppm_data_index, (int)l_data_size);
                                ppm_data_index += l_data_size;
                                l_N_ppm_remaining = l_N_ppm_i - l_data_size;
                                l_data_size = 0;
                            }
                        } while (l_data_size > 0);
                    }
                    
                    // Marker data is released as soon as it has been merged.
                    ppm_markers[i].m_data = null;
                    ppm_markers[i].m_data_size = 0;
                }
            }

            ppm_data = ppm_buffer;
            ppm_data_offset = 0;
            ppm_data_size = ppm_len;
            
            // With the markers gone, a later call with ppm still set replaces ppm_data with an
            // empty buffer.
            ppm_markers_count = 0;
            ppm_markers = null;
            return true;
        } 

        /* ----------------------------------------------------------------------- */

        /**
        * Gets the number of tile parts used for the given change of progression (if any) and the given tile.
        *
        * @param       pino            The offset of the given POC.
        * @param       tileno          The given tile.
        *
        * @return      the number of tile part used for the given change of progression.
        */
        public uint opj_j2k_get_num_tp(uint pino, uint tileno)
        {
            /* get the given tile coding parameter */
            opj_tcp_t tcp = tcps[tileno];
            // pino must be a valid index into tcp.pocs, and tileno a valid index into tcps.
            opj_poc_t poc = tcp.pocs[pino];
            // prog needs at least four characters. The letters C, R, P and L choose which POC end
            // value multiplies tpnum.
            string prog = opj_utils.opj_j2k_convert_progression_order(tcp.prg);
            uint tpnum = 1;

            /* get the progression iteration */
            /* ------------------------------ */

            if (m_enc.m_tp_on == 1)
            {
                // Example: order LRCP, m_tp_flag 'R', layE 3 and resE 4 give tpnum = 3 * 4 = 12
                // and m_tp_pos = 1. When m_tp_on is not 1, the result is 1.
                for (int i = 0; i < 4; ++i)
                {
                    switch (prog[i])
                    {
                        /* component wise */
                        case 'C':
                            tpnum *= poc.compE;
                            break;

                        /* resolution wise */
                        case 'R':
                            tpnum *= poc.resE;
                            break;

                        /* precinct wise */
                        case 'P':
                            tpnum *= poc.prcE;
                            break;

                        /* layer wise */
                        case 'L':
                            tpnum *= poc.layE;
                            break;
                    }

                    /* would we split here ? */
                    if (m_enc.m_tp_flag == prog[i])
                    {
                        m_enc.m_tp_pos = i;
                        break;
                    }
                }
            }

            return tpnum;
        }
    }
}
