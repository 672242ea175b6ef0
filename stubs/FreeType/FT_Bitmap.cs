// Stand-in for the managed FreeType port's FT_Bitmap and FT_Render_Mode (namespace
// BitMiracle.FreeType.Classic): the bitmap that libfreetype6 renders a glyph slot into, copied
// out of FreeType's FT_Bitmap.
using System;
using System.Runtime.InteropServices;

namespace BitMiracle.FreeType.Classic
{
    /// <summary>
    /// The modes of FT_GlyphSlot.FT_Render_Glyph.
    /// </summary>
    public enum FT_Render_Mode
    {
        /// <summary>256 grey levels, one byte a pixel.</summary>
        FT_RENDER_MODE_NORMAL = 0,
        /// <summary>Black and white, one bit a pixel, the high bit first.</summary>
        FT_RENDER_MODE_MONO = 2
    }

    public partial class FT_Bitmap
    {
        internal FT_Bitmap(NativeBitmap bitmap)
        {
            Rows = (int)bitmap.rows;
            Pitch = bitmap.pitch;
            Buffer = new byte[Rows * Math.Abs(Pitch)];
            if (Buffer.Length != 0)
                Marshal.Copy(bitmap.buffer, Buffer, 0, Buffer.Length);
        }

        public int Rows { get; }

        /// <summary>
        /// The bytes from one row to the next; negative when the rows go up from the bottom.
        /// </summary>
        public int Pitch { get; }

        /// <summary>
        /// The rows, in the order FreeType keeps them (see Pitch).
        /// </summary>
        public byte[] Buffer { get; }
    }
}
