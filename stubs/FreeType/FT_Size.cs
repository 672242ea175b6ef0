// Stand-in for the managed FreeType port's FT_Size and FT_Size_Metrics (namespace
// BitMiracle.FreeType.Classic): the active size of a libfreetype6 face, read from FreeType's
// FT_SizeRec when asked for.
using System;

namespace BitMiracle.FreeType.Classic
{
    public partial class FT_Size
    {
        private readonly FT_Size_Metrics m_metrics;

        internal unsafe FT_Size(IntPtr handle)
        {
            NativeSizeRec* rec = (NativeSizeRec*)handle;
            m_metrics = new FT_Size_Metrics();
            m_metrics.HorizontalScale = (int)rec->metrics.x_scale;
        }

        /// <summary>
        /// The metrics of the size, copied at the time FT_Face.Size was read.
        /// </summary>
        public FT_Size_Metrics Metrics
        {
            get { return m_metrics; }
        }
    }

    public partial class FT_Size_Metrics
    {
        /// <summary>
        /// The 16.16 factor from horizontal font units to 26.6 pixels.
        /// </summary>
        public int HorizontalScale { get; set; }
    }
}
