/*
 * Supplies the PSAux module's shared signatures and enums. The delegates cover a table of byte
 * entries, a parser that yields tokens, ints, fixed values and bytes, an outline builder, and a
 * charstring decoder. The enums cover the module's result codes, fields, operators, tokens and
 * parse state. Most delegates take the object they act on as their first argument, so that object
 * is passed explicitly on every call.
 */
namespace BitMiracle.FreeType.Classic.Modules.PSAux
{
    /// <summary>
    /// The bytes for entry idx arrive as a slice of objBuffer given by offset and length, so the
    /// source may be part of a larger buffer.
    /// </summary>
    internal delegate int PS_Table_Add(PS_Table table, int idx, byte[] objBuffer, int offset, int length);

    internal delegate void PS_Table_Done(PS_Table table);

    internal delegate int PS_Table_Init(PS_Table table, int count);

    internal delegate void PS_Table_Release(PS_Table table);

    /// <summary>
    /// Members and numbers match CFF_Err and CID_Err one for one, including the gaps and the Max
    /// value of 187, which is one past the last code.
    /// </summary>
    internal enum PSaux_Err
    {
        PSaux_Err_Ok = 0,
        PSaux_Err_Cannot_Open_Resource = 1,
        PSaux_Err_Unknown_File_Format = 2,
        PSaux_Err_Invalid_File_Format = 3,
        PSaux_Err_Invalid_Version = 4,
        PSaux_Err_Lower_Module_Version = 5,
        PSaux_Err_Invalid_Argument = 6,
        PSaux_Err_Unimplemented_Feature = 7,
        PSaux_Err_Invalid_Table = 8,
        PSaux_Err_Invalid_Offset = 9,
        PSaux_Err_Array_Too_Large = 10,
        PSaux_Err_Missing_Module = 11,
        PSaux_Err_Missing_Property = 12,
        PSaux_Err_Invalid_Glyph_Index = 16,
        PSaux_Err_Invalid_Character_Code = 17,
        PSaux_Err_Invalid_Glyph_Format = 18,
        PSaux_Err_Cannot_Render_Glyph = 19,
        PSaux_Err_Invalid_Outline = 20,
        PSaux_Err_Invalid_Composite = 21,
        PSaux_Err_Too_Many_Hints = 22,
        PSaux_Err_Invalid_Pixel_Size = 23,
        PSaux_Err_Invalid_Handle = 32,
        PSaux_Err_Invalid_Library_Handle = 33,
        PSaux_Err_Invalid_Driver_Handle = 34,
        PSaux_Err_Invalid_Face_Handle = 35,
        PSaux_Err_Invalid_Size_Handle = 36,
        PSaux_Err_Invalid_Slot_Handle = 37,
        PSaux_Err_Invalid_CharMap_Handle = 38,
        PSaux_Err_Invalid_Cache_Handle = 39,
        PSaux_Err_Invalid_Stream_Handle = 40,
        PSaux_Err_Too_Many_Drivers = 48,
        PSaux_Err_Too_Many_Extensions = 49,
        PSaux_Err_Out_Of_Memory = 64,
        PSaux_Err_Unlisted_Object = 65,
        PSaux_Err_Cannot_Open_Stream = 81,
        PSaux_Err_Invalid_Stream_Seek = 82,
        PSaux_Err_Invalid_Stream_Skip = 83,
        PSaux_Err_Invalid_Stream_Read = 84,
        PSaux_Err_Invalid_Stream_Operation = 85,
        PSaux_Err_Invalid_Frame_Operation = 86,
        PSaux_Err_Nested_Frame_Access = 87,
        PSaux_Err_Invalid_Frame_Read = 88,
        PSaux_Err_Raster_Uninitialized = 96,
        PSaux_Err_Raster_Corrupted = 97,
        PSaux_Err_Raster_Overflow = 98,
        PSaux_Err_Raster_Negative_Height = 99,
        PSaux_Err_Too_Many_Caches = 112,
        PSaux_Err_Invalid_Opcode = 128,
        PSaux_Err_Too_Few_Arguments = 129,
        PSaux_Err_Stack_Overflow = 130,
        PSaux_Err_Code_Overflow = 131,
        PSaux_Err_Bad_Argument = 132,
        PSaux_Err_Divide_By_Zero = 133,
        PSaux_Err_Invalid_Reference = 134,
        PSaux_Err_Debug_OpCode = 135,
        PSaux_Err_ENDF_In_Exec_Stream = 136,
        PSaux_Err_Nested_DEFS = 137,
        PSaux_Err_Invalid_CodeRange = 138,
        PSaux_Err_Execution_Too_Long = 139,
        PSaux_Err_Too_Many_Function_Defs = 140,
        PSaux_Err_Too_Many_Instruction_Defs = 141,
        PSaux_Err_Table_Missing = 142,
        PSaux_Err_Horiz_Header_Missing = 143,
        PSaux_Err_Locations_Missing = 144,
        PSaux_Err_Name_Table_Missing = 145,
        PSaux_Err_CMap_Table_Missing = 146,
        PSaux_Err_Hmtx_Table_Missing = 147,
        PSaux_Err_Post_Table_Missing = 148,
        PSaux_Err_Invalid_Horiz_Metrics = 149,
        PSaux_Err_Invalid_CharMap_Format = 150,
        PSaux_Err_Invalid_PPem = 151,
        PSaux_Err_Invalid_Vert_Metrics = 152,
        PSaux_Err_Could_Not_Find_Context = 153,
        PSaux_Err_Invalid_Post_Table_Format = 154,
        PSaux_Err_Invalid_Post_Table = 155,
        PSaux_Err_Syntax_Error = 160,
        PSaux_Err_Stack_Underflow = 161,
        PSaux_Err_Ignore = 162,
        PSaux_Err_No_Unicode_Glyph_Name = 163,
        PSaux_Err_Missing_Startfont_Field = 176,
        PSaux_Err_Missing_Font_Field = 177,
        PSaux_Err_Missing_Size_Field = 178,
        PSaux_Err_Missing_Fontboundingbox_Field = 179,
        PSaux_Err_Missing_Chars_Field = 180,
        PSaux_Err_Missing_Startchar_Field = 181,
        PSaux_Err_Missing_Encoding_Field = 182,
        PSaux_Err_Missing_Bbx_Field = 183,
        PSaux_Err_Bbx_Too_Big = 184,
        PSaux_Err_Corrupted_Font_Header = 185,
        PSaux_Err_Corrupted_Font_Glyphs = 186,
        PSaux_Err_Max = 187,
    }

    internal delegate void ParserDoneFunc(PS_Parser parser);

    internal delegate void ParserInitFunc(PS_Parser parser, byte[] block, int length);

    /// <summary>
    /// ParserLoadFieldTableFunc has this exact signature too. objects holds up to max_objects
    /// targets typed as object, and pflags is passed by ref so the callee can change the caller's
    /// flag word.
    /// </summary>
    internal delegate int ParserLoadFieldFunc(PS_Parser parser, T1_Field field, object[] objects, uint max_objects, ref uint pflags);

    internal delegate int ParserLoadFieldTableFunc(PS_Parser parser, T1_Field field, object[] objects, uint max_objects, ref uint pflags);

    internal delegate void ParserSkipPSTokenFunc(PS_Parser parser);

    internal delegate void ParserSkipSpacesFunc(PS_Parser parser);

    /// <summary>
    /// The int result and the byte count are separate. Because pnum_bytes is out, it must be
    /// assigned on every return path, and max_bytes limits the space in bytes from offset onward.
    /// </summary>
    internal delegate int ParserToBytesFunc(PS_Parser parser, byte[] bytes, int offset, int max_bytes, out int pnum_bytes, bool delimiters);

    /// <summary>
    /// max_coords is passed apart from the coords array, so the limit need not equal coords.Length.
    /// </summary>
    internal delegate int ParserToCoordArrayFunc(PS_Parser parser, int max_coords, short[] coords);

    internal delegate int ParserToFixedArrayFunc(PS_Parser parser, int max_values, int[] values, int power_ten);

    internal delegate int ParserToFixedFunc(PS_Parser parser, int power_ten);

    internal delegate int ParserToIntFunc(PS_Parser parser);

    /// <summary>
    /// The caller supplies the array with max_tokens as a limit. Nothing is passed by ref or out,
    /// so the int result is the only value handed back.
    /// </summary>
    internal delegate int ParserToTokenArrayFunc(PS_Parser parser, T1_Token[] tokens, int max_tokens);

    internal delegate void ParserToTokenFunc(PS_Parser parser, T1_Token token);

    internal delegate int T1_Builder_Add_Contour_Func(T1_Builder builder);

    /// <summary>
    /// Add_Point1 returns an int while Add_Point returns void, so only this variant hands a result
    /// back to its caller.
    /// </summary>
    internal delegate int T1_Builder_Add_Point1_Func(T1_Builder builder, int x, int y);

    internal delegate void T1_Builder_Add_Point_Func(T1_Builder builder, int x, int y, byte flag);

    internal delegate int T1_Builder_Check_Points_Func(T1_Builder builder, int count);

    internal delegate void T1_Builder_Close_Contour_Func(T1_Builder builder);

    internal delegate void T1_Builder_Done_Func(T1_Builder builder);

    /// <summary>
    /// The hinting flag is fixed when the builder is set up, together with the face, size and slot
    /// it works on.
    /// </summary>
    internal delegate void T1_Builder_Init_Func(T1_Builder builder, FT_Face face, FT_Size size, FT_GlyphSlot slot, bool hinting);

    internal delegate int T1_Builder_Start_Point_Func(T1_Builder builder, int x, int y);

    internal delegate int T1_Decoder_Callback(T1_Decoder decoder, uint glyph_index);

    internal delegate void T1_Decoder_Done(T1_Decoder decoder);

    /// <summary>
    /// Init takes a T1_Decoder_Callback as its last argument, and that callback later receives the
    /// decoder and a glyph index. PS_Blend is written fully qualified because it lives in the Type1
    /// namespace.
    /// </summary>
    internal delegate int T1_Decoder_Init(T1_Decoder decoder, FT_Face face, FT_Size size, FT_GlyphSlot slot, string[] glyph_names, BitMiracle.FreeType.Classic.Modules.Type1.PS_Blend blend, bool hinting, FT_Render_Mode hint_mode, T1_Decoder_Callback callback);

    /// <summary>
    /// len is a uint here, while the table and parser delegates use int lengths, so an int length
    /// needs a cast to be passed through.
    /// </summary>
    internal delegate int T1_Decoder_Parse_Charstrings(T1_Decoder decoder, byte[] block, int offset, uint len);

    internal enum T1_FIELD_DICT
    {
        T1_FIELD_DICT_NONE = 0,
        T1_FIELD_DICT_FONTDICT = 1,
        T1_FIELD_DICT_PRIVATE = 2,
    }

    /// <summary>
    /// T1_FIELD_LOCATION_MAX, 9, counts the nine locations 0 to 8 and can size a per-location
    /// table.
    /// </summary>
    internal enum T1_FieldLocation
    {
        T1_FIELD_LOCATION_CID_INFO = 0,
        T1_FIELD_LOCATION_FONT_DICT = 1,
        T1_FIELD_LOCATION_FONT_EXTRA = 2,
        T1_FIELD_LOCATION_FONT_INFO = 3,
        T1_FIELD_LOCATION_PRIVATE = 4,
        T1_FIELD_LOCATION_BBOX = 5,
        T1_FIELD_LOCATION_LOADER = 6,
        T1_FIELD_LOCATION_FACE = 7,
        T1_FIELD_LOCATION_BLEND = 8,
        T1_FIELD_LOCATION_MAX = 9,
    }

    /// <summary>
    /// T1_FIELD_TYPE_MAX, 11, equals the number of types before it (0 to 10).
    /// </summary>
    internal enum T1_FieldType
    {
        T1_FIELD_TYPE_NONE = 0,
        T1_FIELD_TYPE_BOOL = 1,
        T1_FIELD_TYPE_INTEGER = 2,
        T1_FIELD_TYPE_FIXED = 3,
        T1_FIELD_TYPE_FIXED_1000 = 4,
        T1_FIELD_TYPE_STRING = 5,
        T1_FIELD_TYPE_KEY = 6,
        T1_FIELD_TYPE_BBOX = 7,
        T1_FIELD_TYPE_INTEGER_ARRAY = 8,
        T1_FIELD_TYPE_FIXED_ARRAY = 9,
        T1_FIELD_TYPE_CALLBACK = 10,
        T1_FIELD_TYPE_MAX = 11,
    }

    /// <summary>
    /// parser is typed object, so the callback has to cast it to the parser type it expects.
    /// </summary>
    internal delegate void T1_Field_ParseFunc(FT_Face face, object parser);

    /// <summary>
    /// Both the target and the value are typed object, so implementations cast each one, and value
    /// types passed as value are boxed.
    /// </summary>
    internal delegate void T1_Field_SetValueFunc(object obj, int index, object value);

    /// <summary>
    /// op_max, 27, counts the 27 entries from op_none to op_unknown15. Values are explicit, so
    /// inserting one mid-list means renumbering the rest.
    /// </summary>
    internal enum T1_Operator
    {
        op_none = 0,
        op_endchar = 1,
        op_hsbw = 2,
        op_seac = 3,
        op_sbw = 4,
        op_closepath = 5,
        op_hlineto = 6,
        op_hmoveto = 7,
        op_hvcurveto = 8,
        op_rlineto = 9,
        op_rmoveto = 10,
        op_rrcurveto = 11,
        op_vhcurveto = 12,
        op_vlineto = 13,
        op_vmoveto = 14,
        op_dotsection = 15,
        op_hstem = 16,
        op_hstem3 = 17,
        op_vstem = 18,
        op_vstem3 = 19,
        op_div = 20,
        op_callothersubr = 21,
        op_callsubr = 22,
        op_pop = 23,
        op_return = 24,
        op_setcurrentpoint = 25,
        op_unknown15 = 26,
        op_max = 27,
    }

    internal enum T1_ParseState
    {
        T1_Parse_Start = 0,
        T1_Parse_Have_Width = 1,
        T1_Parse_Have_Moveto = 2,
        T1_Parse_Have_Path = 3,
    }

    internal enum T1_TokenType
    {
        T1_TOKEN_TYPE_NONE = 0,
        T1_TOKEN_TYPE_ANY = 1,
        T1_TOKEN_TYPE_STRING = 2,
        T1_TOKEN_TYPE_ARRAY = 3,
        T1_TOKEN_TYPE_KEY = 4,
        T1_TOKEN_TYPE_MAX = 5,
    }
}
