namespace BitMiracle.OpenJpeg.NET.Internal
{
    internal class opj_encoding_param_t 
    {
        /** maximum size a codes-block bitstream can have */
        public uint m_max_comp_size;
        /// <summary>
        /// Index in the progression string where tiles are split into tile-parts.
        /// opj_j2k_get_num_tp sets it.
        /// </summary>
        public int m_tp_pos;
        /**
        Layer allocation by rate/distortion
        if == null, rate control has been specified
        else rate control by rate/distortion or no rate control at all
        */
        public int[] m_matrice;
        /// <summary>
        /// Compared with the letters C, R, P and L of the progression order.
        /// </summary>
        public byte m_tp_flag;
        /* <summary> ** */
        /* <para> = 1 if rate allocation is made thanks to the distorsion level.</para> */
        /* <para> = 0 if not</para> */
        /** */
        public uint m_disto_alloc;
        /* <summary> ** */
        /* <para> = 1 if rate allocation is made thanks to fixed layer</para> */
        /* <para> = 0 if not</para> */
	    /* <seealso cref=cp_t.matrice> */
        /** */
        public uint m_fixed_alloc;
        /* <summary> ** */
        /* <para> = 1 if quality allocation is made thanks to fixed layer</para> */
        /* <para> = 0 if not</para> */
        /* <seealso cref="cp_t.matrice"> */
        /** */
        public uint m_fixed_quality;

        /// <summary>
        /// opj_j2k_get_num_tp splits into tile-parts only when this equals 1.
        /// </summary>
        public uint m_tp_on;
    }
}
