/*
 * Parses the top-level structure of a CFF font program and provides lookups over it. cff_font_load
 * reads the header through the cff_header_fields frame. It then reads the Name, Top DICT, String
 * and Global Subr INDEXes in stream order and loads the top sub-font from the selected Top DICT.
 * From there it follows the Top DICT's offsets to the CharStrings INDEX, the CID FDArray and
 * FDSelect, the charset and the encoding. The name, string and SID helpers, the standard-code
 * glyph lookup and the glyph data pair all read fields that load fills in. cff_get_glyph_data and
 * cff_free_glyph_data must be used as a pair, and both take the same incremental or CharStrings
 * branch.
 */
using System;
using System.Text;

using BitMiracle.FreeType.Classic.Modules.Base;
using BitMiracle.FreeType.Classic.Modules.PSHinter;
using BitMiracle.FreeType.Classic.Modules.Services;
using BitMiracle.FreeType.Classic.Modules.TrueType;
using BitMiracle.FreeType.Classic.Modules.Type1;
using BitMiracle.FreeType.Classic.Utilities;

namespace BitMiracle.FreeType.Classic.Modules.Cff
{
    /// <summary>
    /// Holds the parsed state of one CFF font; cff_font_load fills it and the other static methods
    /// read it.
    /// </summary>
    internal class CFF_Font
    {
        // CFF_MAX_CID_FONTS: we limit CID-keyed fonts to a maximum of 256 
        // sub-fonts; should be sufficient in all cases; 
        // 
        // Most PDF documents use at most 2, even for fonts with many
        // hundreds/thousands glyphs. It doesn't make much sense to have more
        // sub-fonts in a CID-keyed font to address that many glyphs... 
        //
        public const int CFF_MAX_CID_FONTS = 256;
        
        /// <summary>
        /// cff_font_load stores the stream it was given here, before any other read.
        /// </summary>
        public FT_Stream stream;

        /// <summary>
        /// Set only for bare CFF data, where it equals the Name INDEX count.
        /// </summary>
        public uint num_faces;
        /// <summary>
        /// Equals the CharStrings INDEX count; the charset and encoding are loaded for this many
        /// glyphs.
        /// </summary>
        public uint num_glyphs;

        public byte version_major;
        public byte version_minor;
        public byte header_size;
        public byte absolute_offsize;  // not handled properly

        public string font_name;
        public CFF_Index name_index = new CFF_Index();
        /// <summary>
        /// Read right after the Name INDEX, so it holds the Top DICT INDEX; the entry at the
        /// selected face index is loaded into top_font.
        /// </summary>
        public CFF_Index font_dict_index = new CFF_Index();
        public CFF_Index private_index = new CFF_Index();
        public CFF_Index local_subrs_index = new CFF_Index();
        public CFF_Index top_dict_index = new CFF_Index();

        public CFF_Index global_subrs_index = new CFF_Index();
        /// <summary>
        /// One slice per global subroutine, filled from global_subrs_index near the end of a
        /// successful load.
        /// </summary>
        public ArrayOffset<byte>[] global_subrs;

        public CFF_Encoding encoding = new CFF_Encoding();
        public CFF_Charset charset = new CFF_Charset();

        public uint num_strings;
        /// <summary>
        /// Per-entry slices of the custom strings from the String INDEX, with num_strings as their
        /// count; SID 391 maps to entry 0.
        /// </summary>
        public ArrayOffset<byte>[] strings;
        public byte[] string_pool;

        public CFF_Index charstrings_index = new CFF_Index();

        public uint num_subfonts;
        /// <summary>
        /// Fixed at CFF_MAX_CID_FONTS slots; only the first num_subfonts get objects, and only for
        /// CID-keyed fonts.
        /// </summary>
        public CFF_SubFont[] subfonts = new CFF_SubFont[CFF_MAX_CID_FONTS];
        public CFF_FDSelect fd_select = new CFF_FDSelect();

        // interface to PSHinter service
        public PSHinter_Interface pshinter;

        // interface to PSNames service
        public FT_Service_PsCMaps psnames;

        /// <summary>
        /// Its font_dict supplies the offsets that cff_font_load follows after the Top DICT is
        /// parsed.
        /// </summary>
        public CFF_SubFont top_font = new CFF_SubFont();

        public PS_FontInfo font_info;

        public string registry;
        public string ordering;

        #region Header test
        /// <summary>
        /// Reads the four header bytes in order: major version, minor version, header size and
        /// offset size. Each field calls the matching Parse method with this font as obj.
        /// </summary>
        private static readonly BitMiracle.FreeType.Classic.Modules.Base.FT_Frame_Field[] cff_header_fields =
        {
            BitMiracle.FreeType.Classic.Modules.Base.FT_Frame_Field.CreateFrameStart(4), // sizeof(CFF_Font.HeaderRec)

            new BitMiracle.FreeType.Classic.Modules.Base.FT_Frame_Field(BitMiracle.FreeType.Classic.Modules.Base.FT_Frame_Op.ft_frame_byte, ParseVersionMajor),
            new BitMiracle.FreeType.Classic.Modules.Base.FT_Frame_Field(BitMiracle.FreeType.Classic.Modules.Base.FT_Frame_Op.ft_frame_byte, ParseVersionMinor),
            new BitMiracle.FreeType.Classic.Modules.Base.FT_Frame_Field(BitMiracle.FreeType.Classic.Modules.Base.FT_Frame_Op.ft_frame_byte, ParseHeaderSize),
            new BitMiracle.FreeType.Classic.Modules.Base.FT_Frame_Field(BitMiracle.FreeType.Classic.Modules.Base.FT_Frame_Op.ft_frame_byte, ParseAbsoluteOffSize),

            BitMiracle.FreeType.Classic.Modules.Base.FT_Frame_Field.CreateFrameEnd() 
        };

        /// <summary>
        /// Callback for the first header byte. obj is the CFF_Font passed to FT_Stream_ReadFields
        /// and val is the byte read, narrowed back to a byte.
        /// </summary>
        static public void ParseVersionMajor(object obj, int index, object val)
        {
            CFF_Font font = (CFF_Font)obj;
            
            font.version_major = (byte)Convert.ToUInt32(val, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Same pattern as ParseVersionMajor, for the second header byte.
        /// </summary>
        static public void ParseVersionMinor(object obj, int index, object val)
        {
            CFF_Font font = (CFF_Font)obj;

            font.version_minor = (byte)Convert.ToUInt32(val, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Same pattern, for the third header byte; cff_font_load later uses this value to skip any
        /// extra header bytes.
        /// </summary>
        static public void ParseHeaderSize(object obj, int index, object val)
        {
            CFF_Font font = (CFF_Font)obj;

            font.header_size = (byte)Convert.ToUInt32(val, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Same pattern, for the fourth header byte.
        /// </summary>
        static public void ParseAbsoluteOffSize(object obj, int index, object val)
        {
            CFF_Font font = (CFF_Font)obj;

            font.absolute_offsize = (byte)Convert.ToUInt32(val, System.Globalization.CultureInfo.InvariantCulture);
        }
        #endregion
        
        #region Fields and fonts
        /// <summary>
        /// pure_cff is true for bare CFF data and false for CFF inside an SFNT; face_index selects
        /// the entry in the Name INDEX. Returns 0 or an error code. Once the String INDEX is read,
        /// every exit passes through Stringfail so that index is released.
        /// </summary>
        public static int cff_font_load(FT_Library library, FT_Stream stream, int face_index, CFF_Font font, bool pure_cff)
        {
            font.stream = stream;

            CFF_FontRecDict top = font.top_font.font_dict;

            // CFF offsets are relative to the start of the CFF data, so this position is added to
            // each offset taken from the Top DICT.
            uint base_offset = (uint)FT_Stream.FT_Stream_Pos(stream);

            int error = FT_Stream.FT_Stream_ReadFields(stream, cff_header_fields, font);
            if (error != 0)
                goto Exit;

            // Only major version 1 is accepted; a header shorter than 4 bytes or an offset size
            // above 4 marks the data as not CFF.
            if (font.version_major != 1 ||
                font.header_size < 4 ||
                font.absolute_offsize > 4)
            {
                error = ErrorBase.FT_THROW(ErrorCode.Unknown_File_Format);
                goto Exit;
            }

            // Skips any header bytes past the four already read; for example, a header_size of 6
            // skips 2.
            error = FT_Stream.FT_Stream_Skip(stream, font.header_size - 4);
            if (error != 0)
                goto Exit;

            // The INDEXes are stored back to back, so this order (Name, Top DICT, String, Global
            // Subr) must follow the CFF layout.
            error = CFF_Index.cff_index_init(font.name_index, stream, false);
            if (error != 0)
                goto Exit;

            error = CFF_Index.cff_index_init(font.font_dict_index, stream, false);
            if (error != 0)
                goto Exit;

            CFF_Index string_index = new CFF_Index();
            error = CFF_Index.cff_index_init(string_index, stream, true);
            if (error != 0)
                goto Fail_Top;

            error = CFF_Index.cff_index_init(font.global_subrs_index, stream, true);
            if (error != 0)
                goto Stringfail;

            // Splits the String INDEX into one slice per string in font.strings, with string_pool
            // passed to receive the pool.
            error = CFF_Index.cff_index_get_pointers(string_index, ref font.strings, true, ref font.string_pool);
            if (error != 0)
                goto Stringfail;

            font.num_strings = string_index.count;

            int idx;

            if (pure_cff)
            {
                // the requested subfont must be present in the name index
                //
                idx = face_index;

                // A negative face_index also passes this test and is handled below.
                if (!(idx < (int)font.name_index.count))
                {
                    FreeTypeDebug.FT_ERROR("cff_font_load: invalid subfont index for pure CFF font ({0:D})\n", new object[] {idx});
                    error = ErrorBase.FT_THROW(ErrorCode.Invalid_Argument);
                    goto Stringfail;
                }

                font.num_faces = font.name_index.count;
            }
            else
            {
                // CFF data in an SFNT wrapper can have at most one named subfont
                //
                idx = 0;

                if (font.name_index.count > 1)
                {
                    FreeTypeDebug.FT_ERROR("cff_font_load: invalid CFF font with multiple subfonts\n" +
                                           "               in SFNT wrapper\n", new object[0]);
                    error = ErrorBase.FT_THROW(ErrorCode.Invalid_File_Format);
                    goto Stringfail;
                }
            }

            // A negative face index returns here with error still 0. By then the header and
            // INDEXes have been read, but no Top DICT has been loaded.
            if (face_index < 0)
                goto Stringfail;

            // Parses the Top DICT at idx into top_font, which fills top with the offsets used
            // below.
            error = CFF_SubFont.cff_subfont_load(font.top_font, font.font_dict_index, (uint)idx, stream, base_offset, library);
            if (error != 0)
                goto Stringfail;

            error = FT_Stream.FT_Stream_Seek(stream, base_offset + top.charstrings_offset);
            if (error != 0)
                goto Stringfail;

            error = CFF_Index.cff_index_init(font.charstrings_index, stream, false);
            if (error != 0)
                goto Stringfail;

            // A registry other than 65535 marks a CID-keyed font, whose Font DICTs come from the
            // FDArray INDEX at cid_fd_array_offset.
            if (top.cid_registry != 65535)
            {
                error = FT_Stream.FT_Stream_Seek(stream, base_offset + top.cid_fd_array_offset);
                if (error != 0)
                    goto Stringfail;

                CFF_Index cid_index = new CFF_Index();
                error = CFF_Index.cff_index_init(cid_index, stream, false);
                if (error != 0)
                    goto Stringfail;

                if (cid_index.count > CFF_MAX_CID_FONTS)
                    goto Exit4;

                font.num_subfonts = cid_index.count;

                // Objects are created for every entry before any of them is loaded.
                for (uint i = 0; i < cid_index.count; i++)
                    font.subfonts[i] = new CFF_SubFont();

                for (uint i = 0; i < cid_index.count; i++)
                {
                    CFF_SubFont sub = font.subfonts[i];

                    error = CFF_SubFont.cff_subfont_load(sub, cid_index, i, stream, base_offset, library);
                    if (error != 0)
                        goto Exit4;
                }

                // FDSelect maps each of the charstrings_index.count glyphs to one of these
                // sub-fonts.
                error = CFF_FDSelect.CFF_Load_FD_Select(font.fd_select, font.charstrings_index.count, stream, base_offset + top.cid_fd_select_offset);

                // The FDArray INDEX is released on both the success and failure paths before the
                // error is checked.
                Exit4:
                CFF_Index.cff_index_done(cid_index);
                if (error != 0)
                    goto Stringfail;
            }
            else
                font.num_subfonts = 0;

            if (top.charstrings_offset == 0)
            {
                FreeTypeDebug.FT_ERROR("cff_font_load: no charstrings offset\n", new object[0]);
                error = ErrorBase.FT_THROW(ErrorCode.Invalid_File_Format);
                goto Stringfail;
            }

            font.num_glyphs = font.charstrings_index.count;

            error = CFF_Index.cff_index_get_pointers(font.global_subrs_index, ref font.global_subrs);
            if (error != 0)
                goto Stringfail;

            if (font.num_glyphs > 0)
            {
                // The charset is read in CID form only for bare CFF data with a registry; CFF
                // inside an SFNT is loaded as a name-keyed charset even if it has a registry.
                bool isCID = ((top.cid_registry != 65535) && pure_cff);

                error = CFF_Charset.cff_charset_load(font.charset, font.num_glyphs, stream, base_offset, top.charset_offset, isCID);
                if (error != 0)
                    goto Stringfail;

                // Only name-keyed fonts get an encoding.
                if (top.cid_registry == 65535)
                {
                    error = CFF_Encoding.cff_encoding_load(font.encoding, font.charset, font.num_glyphs, stream, base_offset, top.encoding_offset);

                    if (error != 0)
                        goto Stringfail;
                }
            }

            // Done last, so font_name is set only when every step above succeeded.
            font.font_name = cff_index_get_name(font, (uint)idx);

            Stringfail:
            CFF_Index.cff_index_done(string_index);
            goto Exit;

            // Reached only when the String INDEX itself failed to load.
            Fail_Top:
            CFF_Index.cff_index_done(string_index);

            Exit:
            return error;
        }

        /// <summary>
        /// Returns null when the element can't be accessed. Otherwise the bytes are turned into a
        /// string and the element is released with cff_index_forget_element.
        /// </summary>
        public static string cff_index_get_name(CFF_Font font, uint element)
        {
            CFF_Index idx = font.name_index;

            ArrayOffset<byte> bytes = new ArrayOffset<byte>();
            uint len;
            int error = CFF_Index.cff_index_access_element(idx, element, bytes, out len);

            if (error != 0)
                return null;

            string name = Utils.GetString(bytes.buffer, bytes.offset, (int)len);

            CFF_Index.cff_index_forget_element(idx, ref bytes);

            return name;
        }

        public static string cff_index_get_string(CFF_Font font, uint element)
        {
            // An index at or past num_strings gives null instead of reading past the array.
            return element < font.num_strings ? Utils.GetString(font.strings[element].buffer, font.strings[element].offset) : null;
        }

        /// <summary>
        /// SIDs 0 to 390 are standard strings supplied by psnames, and 65535 gives null. Higher
        /// SIDs index the String INDEX after subtracting 391; for example, SID 395 reads
        /// strings[4].
        /// </summary>
        public static string cff_index_get_sid_string(CFF_Font font, uint sid)
        {
            // if it is not a standard string, return it
            if (sid == 65535)
                return null;
            else if (sid > 390)
                return cff_index_get_string(font, sid - 391);
            else if (font.psnames == null)
                return null;
            else
                return font.psnames.adobe_std_strings(sid);
        }

        /// <summary>
        /// Returns the first glyph whose charset SID equals the standard-encoding SID for charcode.
        /// It returns -1 when there is no charset, the code is outside 0 to 255, or nothing
        /// matches. The search is linear over num_glyphs.
        /// </summary>
        public static int cff_lookup_glyph_by_stdcharcode(CFF_Font cff, int charcode)
        {
            // whether there is a charset to map to glyph names
            if (cff.charset.sids == null)
                return -1;
            else if (charcode < 0 || charcode > 255)
                return -1;
            else
            {
                // First, we convert the code to a Standard Encoding SID
                // (Note: CFF standard encoding has the same codes as the
                //        standard encoding).
                //
                ushort standcode = CFF_Encoding.cff_get_standard_encoding((uint)charcode);

                // Then, we look for the corresponding glyph index.  It is 
                // simply given by the index in the charset table
                //
                for (uint i = 0; i < cff.num_glyphs; i++)
                {
                    if (cff.charset.sids[i] == standcode)
                        return (int)i;
                }
                return -1;
            }
        }

        /// <summary>
        /// Returns a glyph's charstring bytes in pointer and length. For incremental fonts they
        /// come from the callback; otherwise they come from the CharStrings INDEX. Release them
        /// with cff_free_glyph_data.
        /// </summary>
        public static int cff_get_glyph_data(TT_Face face,
                                             uint glyph_index,
                                             ArrayOffset<byte> pointer,
                                             out uint length)
        {
            if (face.internal_face.incremental_interface != null)
            {
                FT_Data data = new FT_Data();

                // For incremental fonts get the character data using the callback function
                int error = face.internal_face.incremental_interface.funcs.get_glyph_data(face.internal_face.incremental_interface.obj, glyph_index, data);

                // pointer and length are set from data even when the callback returned an error.
                pointer.Assign(data.pointer);
                length = (uint)data.length;

                return error;
            }
            else
            {
                // extra.data holds the CFF_Font for this face.
                CFF_Font cff = (CFF_Font)face.extra.data;

                // For ordinary fonts read the CharString data directly
                return CFF_Index.cff_index_access_element(cff.charstrings_index,
                                                          glyph_index,
                                                          pointer,
                                                          out length);
            }
        }

        /// <summary>
        /// Releases what cff_get_glyph_data handed out, taking the same branch on
        /// incremental_interface.
        /// </summary>
        public static void cff_free_glyph_data(TT_Face face,
                            ArrayOffset<byte> pointer,
                            uint length)
        {
            if (face.internal_face.incremental_interface != null)
            {
                FT_Data data = new FT_Data();
                // A new slice over the same buffer and offset is passed to the callback together
                // with the length.
                data.pointer = new ArrayOffset<byte>(pointer.buffer, pointer.offset);
                data.length = (int)length;
                face.internal_face.incremental_interface.funcs.free_glyph_data(face.internal_face.incremental_interface.obj, data);
            }
            else
            {
                CFF_Font cff = (CFF_Font)face.extra.data;
                CFF_Index.cff_index_forget_element(cff.charstrings_index, ref pointer);
            }
        }
        #endregion
    }
}
