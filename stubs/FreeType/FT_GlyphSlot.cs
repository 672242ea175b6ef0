// Stand-in for the managed FreeType port's FT_GlyphSlot and FT_Glyph_Metrics (namespace
// BitMiracle.FreeType.Classic): the glyph slot of a libfreetype6 face, read live from FreeType's
// FT_GlyphSlotRec, so it always shows the glyph loaded last.
using System;

namespace BitMiracle.FreeType.Classic
{
    public partial class FT_GlyphSlot
    {
        private readonly FT_Face m_face;
        private readonly IntPtr m_handle;
        private readonly FT_Outline m_outline;

        internal FT_GlyphSlot(FT_Face face, IntPtr handle)
        {
            m_face = face;
            m_handle = handle;
            m_outline = new FT_Outline(face, handle);
        }

        /// <summary>
        /// The metrics of the loaded glyph, copied at the time of the call.
        /// </summary>
        public unsafe FT_Glyph_Metrics Metrics
        {
            get
            {
                FT_Glyph_Metrics metrics = new FT_Glyph_Metrics();
                metrics.HoriAdvance = (int)rec()->metrics.horiAdvance;
                return metrics;
            }
        }

        /// <summary>
        /// The outline of the loaded glyph.
        /// </summary>
        public FT_Outline Outline
        {
            get { return m_outline; }
        }

        private unsafe NativeGlyphSlotRec* rec()
        {
            m_face.checkOpen();
            return (NativeGlyphSlotRec*)m_handle;
        }
    }

    public partial class FT_Glyph_Metrics
    {
        /// <summary>
        /// The horizontal advance: 26.6 pixels, or font units after FT_LOAD_NO_SCALE.
        /// </summary>
        public int HoriAdvance { get; set; }
    }
}
