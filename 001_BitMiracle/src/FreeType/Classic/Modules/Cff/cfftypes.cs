/*
 * Declares the CFF module's result codes, the field-kind and charstring-operator enums, and three
 * delegate signatures that take either a CFF_Parser or an untyped target object. Nothing here runs
 * on its own. The enums supply named integer constants, and the delegates fix the shapes that
 * implementations elsewhere must match.
 */
namespace BitMiracle.FreeType.Classic.Modules.Cff
{
    /// <summary>
    /// Numbers come in blocks placed near multiples of 16, for example 16 to 23, 32 to 40 and 128
    /// to 155, with gaps such as 13 to 15 and 24 to 31 between them. The values are therefore not
    /// contiguous, so they must not be used as array indices or iterated one by one from 0 up to
    /// CFF_Err_Max.
    /// </summary>
    internal enum CFF_Err
    {
        /// <summary>
        /// Zero is the default value of the enum type, so a CFF_Err variable or field that was
        /// never assigned reads as CFF_Err_Ok.
        /// </summary>
        CFF_Err_Ok = 0,
        CFF_Err_Cannot_Open_Resource = 1,
        CFF_Err_Unknown_File_Format = 2,
        CFF_Err_Invalid_File_Format = 3,
        CFF_Err_Invalid_Version = 4,
        CFF_Err_Lower_Module_Version = 5,
        CFF_Err_Invalid_Argument = 6,
        CFF_Err_Unimplemented_Feature = 7,
        CFF_Err_Invalid_Table = 8,
        CFF_Err_Invalid_Offset = 9,
        CFF_Err_Array_Too_Large = 10,
        CFF_Err_Missing_Module = 11,
        CFF_Err_Missing_Property = 12,
        CFF_Err_Invalid_Glyph_Index = 16,
        CFF_Err_Invalid_Character_Code = 17,
        CFF_Err_Invalid_Glyph_Format = 18,
        CFF_Err_Cannot_Render_Glyph = 19,
        CFF_Err_Invalid_Outline = 20,
        CFF_Err_Invalid_Composite = 21,
        CFF_Err_Too_Many_Hints = 22,
        CFF_Err_Invalid_Pixel_Size = 23,
        CFF_Err_Invalid_Handle = 32,
        CFF_Err_Invalid_Library_Handle = 33,
        CFF_Err_Invalid_Driver_Handle = 34,
        CFF_Err_Invalid_Face_Handle = 35,
        CFF_Err_Invalid_Size_Handle = 36,
        CFF_Err_Invalid_Slot_Handle = 37,
        CFF_Err_Invalid_CharMap_Handle = 38,
        CFF_Err_Invalid_Cache_Handle = 39,
        CFF_Err_Invalid_Stream_Handle = 40,
        CFF_Err_Too_Many_Drivers = 48,
        CFF_Err_Too_Many_Extensions = 49,
        CFF_Err_Out_Of_Memory = 64,
        CFF_Err_Unlisted_Object = 65,
        CFF_Err_Cannot_Open_Stream = 81,
        CFF_Err_Invalid_Stream_Seek = 82,
        CFF_Err_Invalid_Stream_Skip = 83,
        CFF_Err_Invalid_Stream_Read = 84,
        CFF_Err_Invalid_Stream_Operation = 85,
        CFF_Err_Invalid_Frame_Operation = 86,
        CFF_Err_Nested_Frame_Access = 87,
        CFF_Err_Invalid_Frame_Read = 88,
        CFF_Err_Raster_Uninitialized = 96,
        CFF_Err_Raster_Corrupted = 97,
        CFF_Err_Raster_Overflow = 98,
        CFF_Err_Raster_Negative_Height = 99,
        CFF_Err_Too_Many_Caches = 112,
        CFF_Err_Invalid_Opcode = 128,
        CFF_Err_Too_Few_Arguments = 129,
        CFF_Err_Stack_Overflow = 130,
        CFF_Err_Code_Overflow = 131,
        CFF_Err_Bad_Argument = 132,
        CFF_Err_Divide_By_Zero = 133,
        CFF_Err_Invalid_Reference = 134,
        CFF_Err_Debug_OpCode = 135,
        CFF_Err_ENDF_In_Exec_Stream = 136,
        CFF_Err_Nested_DEFS = 137,
        CFF_Err_Invalid_CodeRange = 138,
        CFF_Err_Execution_Too_Long = 139,
        CFF_Err_Too_Many_Function_Defs = 140,
        CFF_Err_Too_Many_Instruction_Defs = 141,
        CFF_Err_Table_Missing = 142,
        CFF_Err_Horiz_Header_Missing = 143,
        CFF_Err_Locations_Missing = 144,
        CFF_Err_Name_Table_Missing = 145,
        CFF_Err_CMap_Table_Missing = 146,
        CFF_Err_Hmtx_Table_Missing = 147,
        CFF_Err_Post_Table_Missing = 148,
        CFF_Err_Invalid_Horiz_Metrics = 149,
        CFF_Err_Invalid_CharMap_Format = 150,
        CFF_Err_Invalid_PPem = 151,
        CFF_Err_Invalid_Vert_Metrics = 152,
        CFF_Err_Could_Not_Find_Context = 153,
        CFF_Err_Invalid_Post_Table_Format = 154,
        CFF_Err_Invalid_Post_Table = 155,
        CFF_Err_Syntax_Error = 160,
        CFF_Err_Stack_Underflow = 161,
        CFF_Err_Ignore = 162,
        CFF_Err_No_Unicode_Glyph_Name = 163,
        CFF_Err_Missing_Startfont_Field = 176,
        CFF_Err_Missing_Font_Field = 177,
        CFF_Err_Missing_Size_Field = 178,
        CFF_Err_Missing_Fontboundingbox_Field = 179,
        CFF_Err_Missing_Chars_Field = 180,
        CFF_Err_Missing_Startchar_Field = 181,
        CFF_Err_Missing_Encoding_Field = 182,
        CFF_Err_Missing_Bbx_Field = 183,
        CFF_Err_Bbx_Too_Big = 184,
        CFF_Err_Corrupted_Font_Header = 185,
        CFF_Err_Corrupted_Font_Glyphs = 186,
        /// <summary>
        /// CFF_Err_Max is one past the highest code, 186, so it bounds the range but does not count
        /// the members. A cast from an unlisted int such as 14 still compiles and yields an unnamed
        /// value.
        /// </summary>
        CFF_Err_Max = 187,
    }

    /// <summary>
    /// The parser is the only argument, so a reader must take whatever it reads from the parser's
    /// own state.
    /// </summary>
    internal delegate int CFF_Field_Reader(CFF_Parser parser);

    /// <summary>
    /// The target is typed object, so each implementation has to cast obj to the concrete type it
    /// writes. index and val arrive as plain ints, which leaves any range check on index to the
    /// implementation.
    /// </summary>
    internal delegate void CFF_Field_SetArrayValue_Func(object obj, int index, int val);

    /// <summary>
    /// Differs from the array setter only by having no index argument.
    /// </summary>
    internal delegate void CFF_Field_SetValue_Func(object obj, int val);

    /// <summary>
    /// cff_kind_max, 8, sits one past the last kind and equals the number of members before it (0
    /// to 7), so it can size a table indexed by kind.
    /// </summary>
    internal enum CFF_Kind
    {
        cff_kind_none = 0,
        cff_kind_num = 1,
        cff_kind_fixed = 2,
        cff_kind_fixed_thousand = 3,
        cff_kind_string = 4,
        cff_kind_bool = 5,
        cff_kind_delta = 6,
        cff_kind_callback = 7,
        cff_kind_max = 8,
    }

    /// <summary>
    /// Values run without gaps from cff_op_unknown at 0 to cff_op_max at 59, so cff_op_max equals
    /// the count of entries before it and can size a per-operator table. Each value is written out,
    /// so inserting an operator mid-list means renumbering every later member and cff_op_max by
    /// hand.
    /// </summary>
    internal enum CFF_Operator
    {
        cff_op_unknown = 0,
        cff_op_rmoveto = 1,
        cff_op_hmoveto = 2,
        cff_op_vmoveto = 3,
        cff_op_rlineto = 4,
        cff_op_hlineto = 5,
        cff_op_vlineto = 6,
        cff_op_rrcurveto = 7,
        cff_op_hhcurveto = 8,
        cff_op_hvcurveto = 9,
        cff_op_rcurveline = 10,
        cff_op_rlinecurve = 11,
        cff_op_vhcurveto = 12,
        cff_op_vvcurveto = 13,
        cff_op_flex = 14,
        cff_op_hflex = 15,
        cff_op_hflex1 = 16,
        cff_op_flex1 = 17,
        cff_op_endchar = 18,
        cff_op_hstem = 19,
        cff_op_vstem = 20,
        cff_op_hstemhm = 21,
        cff_op_vstemhm = 22,
        cff_op_hintmask = 23,
        cff_op_cntrmask = 24,
        cff_op_dotsection = 25,
        cff_op_abs = 26,
        cff_op_add = 27,
        cff_op_sub = 28,
        cff_op_div = 29,
        cff_op_neg = 30,
        cff_op_random = 31,
        cff_op_mul = 32,
        cff_op_sqrt = 33,
        cff_op_blend = 34,
        cff_op_drop = 35,
        cff_op_exch = 36,
        cff_op_index = 37,
        cff_op_roll = 38,
        cff_op_dup = 39,
        cff_op_put = 40,
        cff_op_get = 41,
        cff_op_store = 42,
        cff_op_load = 43,
        cff_op_and = 44,
        cff_op_or = 45,
        cff_op_not = 46,
        cff_op_eq = 47,
        cff_op_ifelse = 48,
        cff_op_callsubr = 49,
        cff_op_callgsubr = 50,
        cff_op_return = 51,
        /// <summary>
        /// From here through cff_op_setcurrentpoint the names are Type 1 charstring operators,
        /// placed after the Type 2 ones.
        /// </summary>
        cff_op_hsbw = 52,
        cff_op_closepath = 53,
        cff_op_callothersubr = 54,
        cff_op_pop = 55,
        cff_op_seac = 56,
        cff_op_sbw = 57,
        cff_op_setcurrentpoint = 58,
        cff_op_max = 59,
    }
}
