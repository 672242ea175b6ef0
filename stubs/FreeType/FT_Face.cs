// Stand-in for the managed FreeType port's FT_Face (namespace BitMiracle.FreeType.Classic): a font
// face of Debian's libfreetype6, made from font bytes, with the face calls the PDF code makes
// (sizes, glyph loading, glyph lookup by code and name, kerning, character maps). The face
// fields are read live from FreeType's FT_FaceRec.
using System;
using System.Runtime.InteropServices;

namespace BitMiracle.FreeType.Classic
{
    public partial class FT_Face : IDisposable
    {
        /// <summary>
        /// Load flag: glyph metrics and outline stay in font units, unhinted.
        /// </summary>
        public const FT_LOAD FT_LOAD_NO_SCALE = FT_LOAD.FT_LOAD_NO_SCALE;


        private readonly FT_Library m_library;
        private IntPtr m_handle;

        // FreeType reads the font from this copy for as long as the face lives.
        private IntPtr m_data;

        private FT_GlyphSlot m_glyph;

        private unsafe FT_Face(FT_Library library, IntPtr handle, IntPtr data)
        {
            m_library = library;
            m_handle = handle;
            m_data = data;
            m_glyph = new FT_GlyphSlot(this, rec()->glyph);
        }

        ~FT_Face()
        {
            release();
        }

        /// <summary>
        /// Makes a face from font bytes (TrueType, OpenType, Type 1, CFF, …) held in memory. The
        /// bytes are copied, so the array may change afterwards. Returns 0 on success, else the
        /// FreeType error code, and face is then null.
        /// </summary>
        public static int FT_New_Memory_Face(FT_Library library, byte[] data, int faceIndex, out FT_Face face)
        {
            face = null;
            if (library == null)
                return (int)FT_Error.FT_Err_Invalid_Library_Handle;

            if (data == null)
                return (int)FT_Error.FT_Err_Invalid_Argument;

            IntPtr copy = Marshal.AllocHGlobal(Math.Max(data.Length, 1));
            Marshal.Copy(data, 0, copy, data.Length);

            int error;
            IntPtr handle = IntPtr.Zero;
            lock (library)
            {
                error = FreeTypeNative.FT_New_Memory_Face(library.m_handle, copy, data.Length, faceIndex, out handle);
            }

            if (error != 0)
            {
                Marshal.FreeHGlobal(copy);
                return error;
            }

            face = new FT_Face(library, handle, copy);
            return 0;
        }

        public void Dispose()
        {
            release();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Loads a glyph into the face's glyph slot (see FT_LOAD for the flags).
        /// </summary>
        public static int FT_Load_Glyph(FT_Face face, long glyphIndex, int loadFlags)
        {
            face.checkOpen();
            if (glyphIndex < 0 || glyphIndex > uint.MaxValue)
                return (int)FT_Error.FT_Err_Invalid_Glyph_Index;

            return FreeTypeNative.FT_Load_Glyph(face.m_handle, (uint)glyphIndex, loadFlags);
        }

        /// <summary>
        /// Returns the glyph index of a character code in the current character map, 0 if none.
        /// </summary>
        public static int FT_Get_Char_Index(FT_Face face, long charcode)
        {
            face.checkOpen();
            return (int)FreeTypeNative.FT_Get_Char_Index(face.m_handle, (ulong)charcode);
        }

        /// <summary>
        /// Returns the glyph index of a glyph name, 0 if the face has no such glyph or no glyph
        /// names.
        /// </summary>
        public static int FT_Get_Name_Index(FT_Face face, string glyphName)
        {
            face.checkOpen();
            return (int)FreeTypeNative.FT_Get_Name_Index(face.m_handle, glyphName);
        }

        /// <summary>
        /// Makes the first character map with the given encoding the current one.
        /// </summary>
        public static int FT_Select_Charmap(FT_Face face, FT_Encoding encoding)
        {
            face.checkOpen();
            return FreeTypeNative.FT_Select_Charmap(face.m_handle, (int)encoding);
        }

        /// <summary>
        /// Makes one of the face's character maps (from CharMaps) the current one.
        /// </summary>
        public static int FT_Set_Charmap(FT_Face face, FT_CharMap charmap)
        {
            face.checkOpen();
            if (charmap == null)
                return (int)FT_Error.FT_Err_Invalid_Argument;

            return FreeTypeNative.FT_Set_Charmap(face.m_handle, charmap.m_handle);
        }

        public unsafe int GlyphCount
        {
            get { return (int)rec()->num_glyphs; }
        }

        /// <summary>
        /// Font units per em square (for example 2048 in most TrueType fonts, 1000 in Type 1).
        /// </summary>
        public unsafe int Units_per_EM
        {
            get { return rec()->units_per_EM; }
        }

        /// <summary>
        /// The family name, or null when the font has none.
        /// </summary>
        public unsafe string FamilyName
        {
            get { return Marshal.PtrToStringAnsi(rec()->family_name); }
        }

        /// <summary>
        /// The face's character maps, in FreeType's order.
        /// </summary>
        public unsafe FT_CharMap[] CharMaps
        {
            get
            {
                NativeFaceRec* face = rec();
                FT_CharMap[] result = new FT_CharMap[face->num_charmaps];
                IntPtr* charmaps = (IntPtr*)face->charmaps;
                for (int i = 0; i < result.Length; i++)
                    result[i] = new FT_CharMap(charmaps[i]);

                return result;
            }
        }

        /// <summary>
        /// The glyph slot that FT_Load_Glyph fills.
        /// </summary>
        public FT_GlyphSlot Glyph
        {
            get { return m_glyph; }
        }

        internal void checkOpen()
        {
            if (m_handle == IntPtr.Zero)
                throw new ObjectDisposedException("FT_Face");
        }

        private unsafe NativeFaceRec* rec()
        {
            checkOpen();
            return (NativeFaceRec*)m_handle;
        }

        private void release()
        {
            lock (m_library)
            {
                if (m_handle != IntPtr.Zero)
                    FreeTypeNative.FT_Done_Face(m_handle);

                m_handle = IntPtr.Zero;
                if (m_data != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(m_data);
                    m_data = IntPtr.Zero;
                }
            }
        }
    }
}
