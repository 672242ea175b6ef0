// Stand-in for the base layer of the managed FreeType port (namespace BitMiracle.FreeType.Classic):
// the calls into the FreeType library (Debian libfreetype6, "libfreetype.so.6") and the layouts of
// the FreeType 2.12 records that the stand-in reads, as they are on 64-bit Linux (x86-64 and
// arm64), where FT_Long, FT_Pos and FT_Fixed are 64 bits wide.
using System;
using System.Runtime.InteropServices;

namespace BitMiracle.FreeType.Classic
{
    internal static class FreeTypeNative
    {
        private const string Library = "libfreetype.so.6";

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int FT_Init_FreeType(out IntPtr library);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int FT_New_Memory_Face(IntPtr library, IntPtr fileBase, long fileSize,
            long faceIndex, out IntPtr face);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int FT_Done_Face(IntPtr face);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int FT_Load_Glyph(IntPtr face, uint glyphIndex, int loadFlags);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint FT_Get_Char_Index(IntPtr face, ulong charcode);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint FT_Get_Name_Index(IntPtr face, [MarshalAs(UnmanagedType.LPStr)] string glyphName);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int FT_Select_Charmap(IntPtr face, int encoding);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int FT_Set_Charmap(IntPtr face, IntPtr charmap);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int FT_Outline_Decompose(IntPtr outline, ref NativeOutlineFuncs funcs, IntPtr user);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int MoveToFunc(ref NativeVector to, IntPtr user);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int ConicToFunc(ref NativeVector control, ref NativeVector to, IntPtr user);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int CubicToFunc(ref NativeVector control1, ref NativeVector control2,
            ref NativeVector to, IntPtr user);
    }

    /// <summary>
    /// FT_Vector: two FT_Pos values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NativeVector
    {
        public long x;
        public long y;
    }

    /// <summary>
    /// FT_BBox: four FT_Pos values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NativeBBox
    {
        public long xMin;
        public long yMin;
        public long xMax;
        public long yMax;
    }

    /// <summary>
    /// FT_Generic: a client pointer and its finalizer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NativeGeneric
    {
        public IntPtr data;
        public IntPtr finalizer;
    }

    /// <summary>
    /// The public part of FT_FaceRec (248 bytes in all; the fields after charmap are private).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NativeFaceRec
    {
        public long num_faces;
        public long face_index;
        public long face_flags;
        public long style_flags;
        public long num_glyphs;
        public IntPtr family_name;
        public IntPtr style_name;
        public int num_fixed_sizes;
        public IntPtr available_sizes;
        public int num_charmaps;
        public IntPtr charmaps;
        public NativeGeneric generic;
        public NativeBBox bbox;
        public ushort units_per_EM;
        public short ascender;
        public short descender;
        public short height;
        public short max_advance_width;
        public short max_advance_height;
        public short underline_position;
        public short underline_thickness;
        public IntPtr glyph;
        public IntPtr size;
        public IntPtr charmap;
    }

    /// <summary>
    /// FT_Glyph_Metrics: eight FT_Pos values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NativeGlyphMetrics
    {
        public long width;
        public long height;
        public long horiBearingX;
        public long horiBearingY;
        public long horiAdvance;
        public long vertBearingX;
        public long vertBearingY;
        public long vertAdvance;
    }

    /// <summary>
    /// FT_Bitmap (40 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NativeBitmap
    {
        public uint rows;
        public uint width;
        public int pitch;
        public IntPtr buffer;
        public ushort num_grays;
        public byte pixel_mode;
        public byte palette_mode;
        public IntPtr palette;
    }

    /// <summary>
    /// FT_Outline (40 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NativeOutline
    {
        public short n_contours;
        public short n_points;
        public IntPtr points;
        public IntPtr tags;
        public IntPtr contours;
        public int flags;
    }

    /// <summary>
    /// The public part of FT_GlyphSlotRec, up to and including the outline.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NativeGlyphSlotRec
    {
        public IntPtr library;
        public IntPtr face;
        public IntPtr next;
        public uint glyph_index;
        public NativeGeneric generic;
        public NativeGlyphMetrics metrics;
        public long linearHoriAdvance;
        public long linearVertAdvance;
        public NativeVector advance;
        public int format;
        public NativeBitmap bitmap;
        public int bitmap_left;
        public int bitmap_top;
        public NativeOutline outline;
    }

    /// <summary>
    /// FT_Size_Metrics.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NativeSizeMetrics
    {
        public ushort x_ppem;
        public ushort y_ppem;
        public long x_scale;
        public long y_scale;
        public long ascender;
        public long descender;
        public long height;
        public long max_advance;
    }

    /// <summary>
    /// The public part of FT_SizeRec.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NativeSizeRec
    {
        public IntPtr face;
        public NativeGeneric generic;
        public NativeSizeMetrics metrics;
    }

    /// <summary>
    /// FT_CharMapRec.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NativeCharMapRec
    {
        public IntPtr face;
        public int encoding;
        public ushort platform_id;
        public ushort encoding_id;
    }

    /// <summary>
    /// FT_Outline_Funcs (48 bytes): four callbacks, the shift and the delta.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NativeOutlineFuncs
    {
        public IntPtr move_to;
        public IntPtr line_to;
        public IntPtr conic_to;
        public IntPtr cubic_to;
        public int shift;
        public long delta;
    }
}
