// Stand-in for the JPEG 2000 library's image records (namespace BitMiracle.OpenJpeg.NET):
// opj_image_t, opj_image_comp_t and opj_image_cmptparm_t, with the fields of libopenjp2 2.5's
// records of those names. The image and its components are managed objects (samples in int
// arrays, one value per pixel, rows top down); the stand-in's encoder copies them into a native
// libopenjp2 image ("libopenjp2.so.7") and its decoder copies a decoded one out.
// opj_image_cmptparm_t has the native layout and goes to libopenjp2 as it is.
using System.Runtime.InteropServices;

namespace BitMiracle.OpenJpeg.NET
{
    /// <summary>
    /// The parameters of one component of a new image.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public partial struct opj_image_cmptparm_t
    {
        /// <summary>Horizontal subsampling of the component relative to the reference grid.</summary>
        public uint dx;

        /// <summary>Vertical subsampling of the component relative to the reference grid.</summary>
        public uint dy;

        public uint w;
        public uint h;
        public uint x0;
        public uint y0;

        /// <summary>Bits per sample.</summary>
        public uint prec;

        /// <summary>Bits per sample, the older name of <see cref="prec"/>.</summary>
        public uint bpp;

        /// <summary>1 for signed samples.</summary>
        public uint sgnd;
    }

    /// <summary>
    /// One component of an image.
    /// </summary>
    public partial class opj_image_comp_t
    {
        public uint dx;
        public uint dy;
        public uint w;
        public uint h;
        public uint x0;
        public uint y0;
        public uint prec;
        public uint bpp;
        public uint sgnd;

        /// <summary>The samples, w * h values, row by row.</summary>
        public int[] data;

        /// <summary>1 if the component is an opacity channel, 2 if a premultiplied one.</summary>
        public ushort alpha;
    }

    /// <summary>
    /// An image: its area on the reference grid and its components.
    /// </summary>
    public partial class opj_image_t
    {
        public uint x0;
        public uint y0;
        public uint x1;
        public uint y1;
        public uint numcomps;
        public OPJ_COLOR_SPACE color_space;
        public opj_image_comp_t[] comps;

        internal opj_image_t()
        {
        }

        /// <summary>
        /// An image of <paramref name="numcmpts"/> components made by <paramref name="cmptparms"/>,
        /// each with room for its w * h samples (all 0).
        /// </summary>
        public opj_image_t(uint numcmpts, opj_image_cmptparm_t[] cmptparms, OPJ_COLOR_SPACE clrspc)
        {
            numcomps = numcmpts;
            color_space = clrspc;
            comps = new opj_image_comp_t[numcmpts];
            for (int i = 0; i < numcmpts; i++)
            {
                opj_image_cmptparm_t parameters = cmptparms[i];
                comps[i] = new opj_image_comp_t
                {
                    dx = parameters.dx,
                    dy = parameters.dy,
                    w = parameters.w,
                    h = parameters.h,
                    x0 = parameters.x0,
                    y0 = parameters.y0,
                    prec = parameters.prec,
                    bpp = parameters.bpp,
                    sgnd = parameters.sgnd,
                    data = new int[(long)parameters.w * parameters.h],
                };
            }
        }
    }
}
