/*
 * Declares the CID module's result codes. Every member carries the same number as the like-named
 * CFF_Err and PSaux_Err member, so a code converted through int between these enums keeps its
 * meaning.
 */
namespace BitMiracle.FreeType.Classic.Modules.Cid
{
    /// <summary>
    /// Members are numbered explicitly and leave gaps, for example nothing between 12 and 16 or
    /// between 88 and 96. A switch over these values should still handle unnamed ints, which a cast
    /// can produce.
    /// </summary>
    internal enum CID_Err
    {
        /// <summary>
        /// CID_Err_Ok is 0, the enum's default value, so a freshly created CID_Err variable or
        /// field already reads as CID_Err_Ok.
        /// </summary>
        CID_Err_Ok = 0,
        CID_Err_Cannot_Open_Resource = 1,
        CID_Err_Unknown_File_Format = 2,
        CID_Err_Invalid_File_Format = 3,
        CID_Err_Invalid_Version = 4,
        CID_Err_Lower_Module_Version = 5,
        CID_Err_Invalid_Argument = 6,
        CID_Err_Unimplemented_Feature = 7,
        CID_Err_Invalid_Table = 8,
        CID_Err_Invalid_Offset = 9,
        CID_Err_Array_Too_Large = 10,
        CID_Err_Missing_Module = 11,
        CID_Err_Missing_Property = 12,
        CID_Err_Invalid_Glyph_Index = 16,
        CID_Err_Invalid_Character_Code = 17,
        CID_Err_Invalid_Glyph_Format = 18,
        CID_Err_Cannot_Render_Glyph = 19,
        CID_Err_Invalid_Outline = 20,
        CID_Err_Invalid_Composite = 21,
        CID_Err_Too_Many_Hints = 22,
        CID_Err_Invalid_Pixel_Size = 23,
        CID_Err_Invalid_Handle = 32,
        CID_Err_Invalid_Library_Handle = 33,
        CID_Err_Invalid_Driver_Handle = 34,
        CID_Err_Invalid_Face_Handle = 35,
        CID_Err_Invalid_Size_Handle = 36,
        CID_Err_Invalid_Slot_Handle = 37,
        CID_Err_Invalid_CharMap_Handle = 38,
        CID_Err_Invalid_Cache_Handle = 39,
        CID_Err_Invalid_Stream_Handle = 40,
        CID_Err_Too_Many_Drivers = 48,
        CID_Err_Too_Many_Extensions = 49,
        CID_Err_Out_Of_Memory = 64,
        CID_Err_Unlisted_Object = 65,
        CID_Err_Cannot_Open_Stream = 81,
        CID_Err_Invalid_Stream_Seek = 82,
        CID_Err_Invalid_Stream_Skip = 83,
        CID_Err_Invalid_Stream_Read = 84,
        CID_Err_Invalid_Stream_Operation = 85,
        CID_Err_Invalid_Frame_Operation = 86,
        CID_Err_Nested_Frame_Access = 87,
        CID_Err_Invalid_Frame_Read = 88,
        CID_Err_Raster_Uninitialized = 96,
        CID_Err_Raster_Corrupted = 97,
        CID_Err_Raster_Overflow = 98,
        CID_Err_Raster_Negative_Height = 99,
        CID_Err_Too_Many_Caches = 112,
        /// <summary>
        /// Codes 128 to 155 form the longest unbroken run, and 156 to 159 stay unused before
        /// CID_Err_Syntax_Error.
        /// </summary>
        CID_Err_Invalid_Opcode = 128,
        CID_Err_Too_Few_Arguments = 129,
        CID_Err_Stack_Overflow = 130,
        CID_Err_Code_Overflow = 131,
        CID_Err_Bad_Argument = 132,
        CID_Err_Divide_By_Zero = 133,
        CID_Err_Invalid_Reference = 134,
        CID_Err_Debug_OpCode = 135,
        CID_Err_ENDF_In_Exec_Stream = 136,
        CID_Err_Nested_DEFS = 137,
        CID_Err_Invalid_CodeRange = 138,
        CID_Err_Execution_Too_Long = 139,
        CID_Err_Too_Many_Function_Defs = 140,
        CID_Err_Too_Many_Instruction_Defs = 141,
        CID_Err_Table_Missing = 142,
        CID_Err_Horiz_Header_Missing = 143,
        CID_Err_Locations_Missing = 144,
        CID_Err_Name_Table_Missing = 145,
        CID_Err_CMap_Table_Missing = 146,
        CID_Err_Hmtx_Table_Missing = 147,
        CID_Err_Post_Table_Missing = 148,
        CID_Err_Invalid_Horiz_Metrics = 149,
        CID_Err_Invalid_CharMap_Format = 150,
        CID_Err_Invalid_PPem = 151,
        CID_Err_Invalid_Vert_Metrics = 152,
        CID_Err_Could_Not_Find_Context = 153,
        CID_Err_Invalid_Post_Table_Format = 154,
        CID_Err_Invalid_Post_Table = 155,
        CID_Err_Syntax_Error = 160,
        CID_Err_Stack_Underflow = 161,
        CID_Err_Ignore = 162,
        CID_Err_No_Unicode_Glyph_Name = 163,
        /// <summary>
        /// The last block, 176 to 186, is contiguous, which is why CID_Err_Max lands directly after
        /// it.
        /// </summary>
        CID_Err_Missing_Startfont_Field = 176,
        CID_Err_Missing_Font_Field = 177,
        CID_Err_Missing_Size_Field = 178,
        CID_Err_Missing_Fontboundingbox_Field = 179,
        CID_Err_Missing_Chars_Field = 180,
        CID_Err_Missing_Startchar_Field = 181,
        CID_Err_Missing_Encoding_Field = 182,
        CID_Err_Missing_Bbx_Field = 183,
        CID_Err_Bbx_Too_Big = 184,
        CID_Err_Corrupted_Font_Header = 185,
        CID_Err_Corrupted_Font_Glyphs = 186,
        /// <summary>
        /// CID_Err_Max, 187, is one past the highest real code, 186, and is not a count of members.
        /// A range check such as value &lt; CID_Err_Max therefore also accepts gap values like 100.
        /// </summary>
        CID_Err_Max = 187,
    }
}
