namespace BitMiracle.FreeType.Classic.Modules.PSHinter
{
    /// <summary>
    /// Error codes of the PostScript hinter. Values are grouped by the high nibble, so each group
    /// starts at an explicit base and the members after it count up by one from there.
    /// </summary>
    internal enum PSH_Err
    {
        /// <summary>
        /// Zero is success; callers test a result against 0, so this value must stay 0.
        /// </summary>
        PSH_Err_Ok = 0, // no error
        PSH_Err_Cannot_Open_Resource, // could not open resource
        PSH_Err_Unknown_File_Format, // unknown file format
        PSH_Err_Invalid_File_Format, // broken file
        PSH_Err_Invalid_Version, // invalid FreeType version
        PSH_Err_Lower_Module_Version, // module version is too low
        PSH_Err_Invalid_Argument, // invalid argument
        PSH_Err_Unimplemented_Feature, // unimplemented feature
        PSH_Err_Invalid_Table, // broken table
        PSH_Err_Invalid_Offset, // broken offset within table
        PSH_Err_Array_Too_Large, // array allocation size too large
        PSH_Err_Missing_Module, // missing module
        PSH_Err_Missing_Property, // missing property
        /// <summary>
        /// Explicit base for the glyph group. The general group ends at 0x0C, so 0x0D to 0x0F are
        /// unused.
        /// </summary>
        PSH_Err_Invalid_Glyph_Index = 0x10, // invalid glyph index
        PSH_Err_Invalid_Character_Code, // invalid character code
        PSH_Err_Invalid_Glyph_Format, // unsupported glyph image format
        PSH_Err_Cannot_Render_Glyph, // cannot render this glyph format
        PSH_Err_Invalid_Outline, // invalid outline
        PSH_Err_Invalid_Composite, // invalid composite glyph
        PSH_Err_Too_Many_Hints, // too many hints
        PSH_Err_Invalid_Pixel_Size, // invalid pixel size

        /// <summary>
        /// Handle errors start at 0x20; the glyph group above ends at 0x17.
        /// </summary>
        PSH_Err_Invalid_Handle = 0x20, // invalid object handle
        PSH_Err_Invalid_Library_Handle, // invalid library handle
        PSH_Err_Invalid_Driver_Handle, // invalid module handle
        PSH_Err_Invalid_Face_Handle, // invalid face handle
        PSH_Err_Invalid_Size_Handle, // invalid size handle
        PSH_Err_Invalid_Slot_Handle, // invalid glyph slot handle
        PSH_Err_Invalid_CharMap_Handle, // invalid character map handle
        PSH_Err_Invalid_Cache_Handle, // invalid cache manager handle
        PSH_Err_Invalid_Stream_Handle, // invalid stream handle

        /// <summary>
        /// Each explicit base is independent of the member count above it. Adding a member to a
        /// group must not push that group past the next base.
        /// </summary>
        PSH_Err_Too_Many_Drivers = 0x30, // too many modules
        PSH_Err_Too_Many_Extensions, // too many extensions

        PSH_Err_Out_Of_Memory = 0x40, // out of memory
        PSH_Err_Unlisted_Object, // unlisted object

        /// <summary>
        /// This group starts at 0x51, not 0x50, so 0x50 is never used.
        /// </summary>
        PSH_Err_Cannot_Open_Stream = 0x51, // cannot open stream
        PSH_Err_Invalid_Stream_Seek, // invalid stream seek
        PSH_Err_Invalid_Stream_Skip, // invalid stream skip
        PSH_Err_Invalid_Stream_Read, // invalid stream read
        PSH_Err_Invalid_Stream_Operation, // invalid stream operation
        PSH_Err_Invalid_Frame_Operation, // invalid frame operation
        PSH_Err_Nested_Frame_Access, // nested frame access
        PSH_Err_Invalid_Frame_Read, // invalid frame read

        /// <summary>
        /// Raster errors occupy 0x60 to 0x63.
        /// </summary>
        PSH_Err_Raster_Uninitialized = 0x60, // raster uninitialized
        PSH_Err_Raster_Corrupted, // raster corrupted
        PSH_Err_Raster_Overflow, // raster overflow
        PSH_Err_Raster_Negative_Height, // negative height while rastering

        PSH_Err_Too_Many_Caches = 0x70, // too many registered caches

        /// <summary>
        /// This group runs from 0x80 through 0x9A without a break. Inserting a member here moves
        /// every later code in the group.
        /// </summary>
        PSH_Err_Invalid_Opcode = 0x80, // invalid opcode
        PSH_Err_Too_Few_Arguments, // too few arguments
        PSH_Err_Stack_Overflow, // stack overflow
        PSH_Err_Code_Overflow, // code overflow
        PSH_Err_Bad_Argument, // bad argument
        PSH_Err_Divide_By_Zero, // division by zero
        PSH_Err_Invalid_Reference, // invalid reference
        PSH_Err_Debug_OpCode, // found debug opcode
        PSH_Err_ENDF_In_Exec_Stream, // found ENDF opcode in execution stream
        PSH_Err_Nested_DEFS, // nested DEFS
        PSH_Err_Invalid_CodeRange, // invalid code range
        PSH_Err_Execution_Too_Long, // execution context too long
        PSH_Err_Too_Many_Function_Defs, // too many function definitions
        PSH_Err_Too_Many_Instruction_Defs, // too many instruction definitions
        PSH_Err_Table_Missing, // SFNT table missing
        PSH_Err_Horiz_Header_Missing, // horizontal header (hhea) table missing
        PSH_Err_Locations_Missing, // locations (loca) table missing
        PSH_Err_Name_Table_Missing, // name table missing
        PSH_Err_CMap_Table_Missing, // character map (cmap) table missing
        PSH_Err_Hmtx_Table_Missing, // horizontal metrics (hmtx) table missing
        PSH_Err_Post_Table_Missing, // PostScript (post) table missing
        PSH_Err_Invalid_Horiz_Metrics, // invalid horizontal metrics
        PSH_Err_Invalid_CharMap_Format, // invalid character map (cmap) format
        PSH_Err_Invalid_PPem, // invalid ppem value
        PSH_Err_Invalid_Vert_Metrics, // invalid vertical metrics
        PSH_Err_Could_Not_Find_Context, // could not find context
        PSH_Err_Invalid_Post_Table_Format, // invalid PostScript (post) table format
        PSH_Err_Invalid_Post_Table, // invalid PostScript (post) table

        /// <summary>
        /// Explicit base 0xA0 keeps this group apart from the 0x80 group even if that group grows.
        /// </summary>
        PSH_Err_Syntax_Error = 0xA0, // opcode syntax error
        PSH_Err_Stack_Underflow, // argument stack underflow
        PSH_Err_Ignore, // ignore glyph
        PSH_Err_No_Unicode_Glyph_Name, // no Unicode glyph name found

        /// <summary>
        /// Field errors for a text bitmap font format, running from 0xB0 to 0xBA.
        /// </summary>
        PSH_Err_Missing_Startfont_Field = 0xB0, // `STARTFONT' field missing
        PSH_Err_Missing_Font_Field, // `FONT' field missing
        PSH_Err_Missing_Size_Field, // `SIZE' field missing
        PSH_Err_Missing_Fontboundingbox_Field, // `FONTBOUNDINGBOX' field missing
        PSH_Err_Missing_Chars_Field, // `CHARS' field missing
        PSH_Err_Missing_Startchar_Field, // `STARTCHAR' field missing
        PSH_Err_Missing_Encoding_Field, // `ENCODING' field missing
        PSH_Err_Missing_Bbx_Field, // `BBX' field missing
        PSH_Err_Bbx_Too_Big, // `BBX' too big
        PSH_Err_Corrupted_Font_Header, // Font header corrupted or missing fields
        PSH_Err_Corrupted_Font_Glyphs, // Font glyphs corrupted or missing fields

        /// <summary>
        /// Takes the value 0xBB, one past the last code. It marks the end of the list and is not an
        /// error.
        /// </summary>
        PSH_Err_Max // counter; do not use
    }
}
