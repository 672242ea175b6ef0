/*
 * Maps character codes of a Type 1 font's own encoding to glyph indices. t1_cmap_custom_init
 * copies the code range and the glyph index array from the face's encoding. char_index and
 * char_next then read them, and done clears them. The class record ties these static functions to
 * instances built by t1_cmap_custom_create.
 */
using System;
using BitMiracle.FreeType.Classic.Modules.Base;
using BitMiracle.FreeType.Classic.Modules.Services;
using BitMiracle.FreeType.Classic.Utilities;

namespace BitMiracle.FreeType.Classic.Modules.PSAux
{
    internal class T1_CMapCustom : FT_CMap
    {
        /// <summary>
        /// Lowest accepted code; together with count it bounds the codes that char_index and
        /// char_next accept.
        /// </summary>
        public UInt32 first;
        public UInt32 count;
        public UInt16[] indices = new UInt16[0];     /* array of glyph indices           */

        public T1_CMapCustom(FT_CMap_Class _clazz, ArrayOffset<byte> arr, FT_CharMap charmap)
            : base(_clazz, charmap)
        {
            this.init(arr);
        }
        
        private static Int32 t1_cmap_custom_init(FT_CMap cm, Object init_data)
        {
            T1_CMapCustom cmap = (T1_CMapCustom)cm;
            BitMiracle.FreeType.Classic.Modules.Type1.T1_Face face = (Type1.T1_Face)cmap.Face;
            BitMiracle.FreeType.Classic.Modules.Type1.T1_Encoding encoding = face.type1.encoding;

            cmap.first = (UInt32)encoding.code_first;
            // Accepted codes run from first up to, but not including, code_last. For example,
            // first 32 and code_last 127 give count 95 and accept codes 32 to 126.
            cmap.count = (UInt32)(encoding.code_last - cmap.first);
            // The array reference is shared with the encoding, not copied, and is indexed by the
            // character code itself rather than by its offset from first.
            cmap.indices = encoding.char_index;
            return 0;
        }

        private static void t1_cmap_custom_done(FT_CMap cm)
        {
            T1_CMapCustom cmap = (T1_CMapCustom)cm;

            // An empty array with a zero range makes every later lookup fall outside the range, so
            // it returns 0.
            cmap.indices = new UInt16[0];
            cmap.first = 0;
            cmap.count = 0;
        }

        private static UInt32 t1_cmap_custom_char_index(FT_CMap cm, UInt32 char_code)
        {
            T1_CMapCustom cmap = (T1_CMapCustom)cm;

            // Codes outside the range map to glyph 0.
            if (char_code >= cmap.first && char_code < cmap.first + cmap.count)
                return cmap.indices[char_code];

            return 0;
        }

        private static UInt32 t1_cmap_custom_char_next(FT_CMap cm, ref UInt32 pchar_code)
        {
            T1_CMapCustom cmap = (T1_CMapCustom)cm;

            // Starts one past the previous code and jumps forward to first if below it. Passing 0
            // therefore starts at 1, or at first when that is larger.
            UInt32 charcode = pchar_code + 1;

            if (charcode < cmap.first)
                charcode = cmap.first;

            for (; charcode < cmap.first + cmap.count; charcode++)
            {
                UInt32 gindex = cmap.indices[charcode];

                // Glyph index 0 marks an unmapped code, so it is skipped.
                if (gindex > 0)
                {
                    pchar_code = charcode;
                    return gindex;
                }
            }

            // When no mapped code remains, both the output code and the returned glyph are 0.
            pchar_code = 0;
            return 0;
        }

        /// <summary>
        /// Only the first five slots are filled; the remaining five are null.
        /// </summary>
        public static readonly FT_CMap_Class t1_cmap_custom_class_rec = new FT_CMap_Class(t1_cmap_custom_create,
        t1_cmap_custom_init,
        t1_cmap_custom_done,
        t1_cmap_custom_char_index,
        t1_cmap_custom_char_next,
        null,
        null,
        null,
        null,
        null);

        private static FT_CMap t1_cmap_custom_create(FT_CMap_Class clazz, ArrayOffset<byte> arr, FT_CharMap charmap)
        {
            return new BitMiracle.FreeType.Classic.Modules.PSAux.T1_CMapCustom(clazz, arr, charmap);
        }

    }
}
