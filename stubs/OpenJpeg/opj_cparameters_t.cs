// Stand-in for the JPEG 2000 library's opj_cparameters_t (namespace BitMiracle.OpenJpeg.NET): the
// encoding parameters, laid out as libopenjp2 2.5's opj_cparameters_t on 64-bit Linux
// (18720 bytes), so that the stand-in's encoder hands them to libopenjp2 ("libopenjp2.so.7") as
// they are. A new instance holds libopenjp2's defaults (opj_set_default_encoder_parameters):
// lossless, no layers set, one tile, 6 resolutions, 64x64 code-blocks, no subsampling.
// Fields the library code does not set are kept private.
using System;
using System.Runtime.InteropServices;

namespace BitMiracle.OpenJpeg.NET
{
    [StructLayout(LayoutKind.Sequential)]
    public partial class opj_cparameters_t
    {
        private int m_tile_size_on;
        private int m_cp_tx0;
        private int m_cp_ty0;
        private int m_cp_tdx;
        private int m_cp_tdy;

        /// <summary>
        /// 1: allocate the layers by the compression ratios in <see cref="tcp_rates"/>.
        /// </summary>
        public int cp_disto_alloc;

        private int m_cp_fixed_alloc;
        private int m_cp_fixed_quality;

        private IntPtr m_cp_matrice;
        private IntPtr m_cp_comment;
        private int m_csty;
        private int m_prog_order;

        // POC[32], 148 bytes each
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32 * 148)]
        private byte[] m_poc = new byte[32 * 148];

        private uint m_numpocs;

        /// <summary>
        /// The number of quality layers.
        /// </summary>
        public int tcp_numlayers;

        /// <summary>
        /// The compression ratio of each layer (e.g. 20 for 20:1), decreasing; 0 for the last
        /// one means lossless.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public float[] tcp_rates = new float[100];

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        private float[] m_tcp_distoratio = new float[100];

        /// <summary>
        /// The number of resolutions (wavelet decomposition levels + 1); the smaller side of the
        /// image must have at least 2^(numresolution - 1) pixels.
        /// </summary>
        public int numresolution;

        private int m_cblockw_init;
        private int m_cblockh_init;
        private int m_mode;

        /// <summary>
        /// 1: the irreversible 9/7 wavelet (lossy); 0: the reversible 5/3 one.
        /// </summary>
        public int irreversible;

        private int m_roi_compno;
        private int m_roi_shift;
        private int m_res_spec;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
        private int[] m_prcw_init = new int[33];

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
        private int[] m_prch_init = new int[33];

        // infile[4096], outfile[4096], index_on, index[4096]
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096 + 4096 + 4 + 4096)]
        private byte[] m_files = new byte[4096 + 4096 + 4 + 4096];

        public int image_offset_x0;
        public int image_offset_y0;
        public int subsampling_dx;
        public int subsampling_dy;

        private int m_decod_format;
        private int m_cod_format;

        // the JPWL settings: 2 ints, 5 arrays of 16, 4 ints, 2 arrays of 16
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2 + 5 * 16 + 4 + 2 * 16)]
        private int[] m_jpwl = new int[2 + 5 * 16 + 4 + 2 * 16];

        private int m_cp_cinema;
        private int m_max_comp_size;
        private int m_cp_rsiz;
        private byte m_tp_on;
        private byte m_tp_flag;

        /// <summary>
        /// 1: the multiple component transform (RGB to YCC) for 3 or more components.
        /// </summary>
        public byte tcp_mct;

        private int m_jpip_on;
        private IntPtr m_mct_data;
        private int m_max_cs_size;
        private ushort m_rsiz;

        public opj_cparameters_t()
        {
            OpenJpegNative.opj_set_default_encoder_parameters(this);
        }
    }
}
