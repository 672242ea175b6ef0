/*
 * Maps codes below 256 to glyph indices through a predefined encoding. code_to_sid turns a code
 * into a string id, sid_to_string turns the id into a glyph name, and that name is searched for in
 * the font's glyph name list. The standard and expert class records share this class and differ
 * only in which code table their init picks from the face's psnames service. Each lookup scans the
 * glyph names linearly, and char_next repeats that scan for each code until one maps.
 */
using System;
using BitMiracle.FreeType.Classic.Modules.Base;
using BitMiracle.FreeType.Classic.Modules.Services;
using BitMiracle.FreeType.Classic.Utilities;

namespace BitMiracle.FreeType.Classic.Modules.PSAux
{
    internal class T1_CMapStd : FT_CMap
    {
        /// <summary>
        /// String ids indexed by character code below 256, taken from the service rather than the
        /// font.
        /// </summary>
        public UInt16[] code_to_sid;
        public PS_Adobe_Std_StringsFunc sid_to_string;

        /// <summary>
        /// Number of entries char_index scans in glyph_names.
        /// </summary>
        public UInt32 num_glyphs;
        public string[] glyph_names = new string[0];

        public T1_CMapStd(FT_CMap_Class _clazz, ArrayOffset<byte> arr, FT_CharMap charmap)
            : base(_clazz, charmap)
        {
            this.init(arr);
        }

        private static void t1_cmap_std_init(T1_CMapStd cmap, Int32 is_expert)
        {
            BitMiracle.FreeType.Classic.Modules.Type1.T1_Face face = (BitMiracle.FreeType.Classic.Modules.Type1.T1_Face)cmap.Face;
            Services.FT_Service_PsCMaps service = (Services.FT_Service_PsCMaps)face.psnames;

            cmap.num_glyphs = (UInt32)face.type1.num_glyphs;
            // The face's own name array is used, so a position found in it is the glyph index.
            cmap.glyph_names = face.type1.glyph_names;
            cmap.sid_to_string = service.adobe_std_strings;

            // is_expert is 1 from t1_cmap_expert_init and 0 from t1_cmap_standard_init.
            if (is_expert != 0)
                cmap.code_to_sid = service.adobe_expert_encoding;
            else
                cmap.code_to_sid = service.adobe_std_encoding;
        }

        private static void t1_cmap_std_done(FT_CMap cmap)
        {
            T1_CMapStd cmap_std = (T1_CMapStd)cmap;

            cmap_std.num_glyphs = 0;
            cmap_std.glyph_names = new string[0];
            cmap_std.sid_to_string = null;
            cmap_std.code_to_sid = null;
        }

        private static UInt32 t1_cmap_std_char_index(FT_CMap cm, UInt32 char_code)
        {
            T1_CMapStd cmap_std = (T1_CMapStd)cm;

            // Only codes below 256 are looked up; any other code yields 0.
            if (char_code < 256)
            {
                UInt32 code = cmap_std.code_to_sid[char_code];
                string glyph_name = cmap_std.sid_to_string(code);

                for (UInt32 n = 0; n < cmap_std.num_glyphs; n++)
                {
                    string s = cmap_std.glyph_names[n];
                    // Null names are skipped, and comparing first characters rejects most names
                    // before the full string comparison.
                    if (s != null && s[0] == glyph_name[0] && s == glyph_name)
                    {
                        // The position in glyph_names is returned as the glyph index, so a match
                        // at position 0 gives the same 0 as no match.
                        return n;
                    }
                }
            }

            return 0;
        }

        private static UInt32 t1_cmap_std_char_next(FT_CMap cm, ref UInt32 pchar_code)
        {
            T1_CMapStd cmap_std = (T1_CMapStd)cm;
            UInt32 charcode = pchar_code + 1;
            UInt32 result;

            // Each candidate code runs a full char_index lookup; a result of 0 counts as unmapped.
            while (charcode < 256)
            {
                result = t1_cmap_std_char_index(cmap_std, charcode);
                if (result > 0)
                {
                    pchar_code = charcode;
                    return result;
                }
                charcode++;
            }

            // Reaching 256 without a mapped code resets the output code to 0 and returns 0.
            pchar_code = 0;
            return 0;
        }

        private static Int32 t1_cmap_standard_init(FT_CMap cmap, object init_data)
        {
            t1_cmap_std_init((BitMiracle.FreeType.Classic.Modules.PSAux.T1_CMapStd)cmap, 0);
            return 0;
        }

        private static Int32 t1_cmap_expert_init(FT_CMap cmap, object init_data)
        {
            t1_cmap_std_init((BitMiracle.FreeType.Classic.Modules.PSAux.T1_CMapStd)cmap, 1);
            return 0;
        }

        /// <summary>
        /// The standard and expert records differ only in their init function; both share the
        /// create, done and lookup functions.
        /// </summary>
        public static readonly FT_CMap_Class t1_cmap_standard_class_rec = new FT_CMap_Class(t1_cmap_standard_create,
        t1_cmap_standard_init,
        t1_cmap_std_done,
        t1_cmap_std_char_index,
        t1_cmap_std_char_next,
        null,
        null,
        null,
        null,
        null);

        public static readonly FT_CMap_Class t1_cmap_expert_class_rec = new FT_CMap_Class(t1_cmap_standard_create,
        t1_cmap_expert_init,
        t1_cmap_std_done,
        t1_cmap_std_char_index,
        t1_cmap_std_char_next,
        null,
        null,
        null,
        null,
        null);

        private static FT_CMap t1_cmap_standard_create(FT_CMap_Class clazz, ArrayOffset<byte> arr, FT_CharMap charmap)
        {
            return new BitMiracle.FreeType.Classic.Modules.PSAux.T1_CMapStd(clazz, arr, charmap);
        }
    }
}
