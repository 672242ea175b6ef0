namespace BitMiracle.FreeType.Classic.Modules.Sfnt
{
    /// <summary>
    /// Error codes of the SFNT driver, with the same grouping and values as the other module error
    /// lists.
    /// </summary>
    internal enum SFNT_Err
    {
        /// <summary>
        /// Zero is success and must stay 0.
        /// </summary>
        SFNT_Err_Ok = 0, // no error
        SFNT_Err_Cannot_Open_Resource, // could not open resource
        SFNT_Err_Unknown_File_Format, // unknown file format
        SFNT_Err_Invalid_File_Format, // broken file
        SFNT_Err_Invalid_Version, // invalid FreeType version
        SFNT_Err_Lower_Module_Version, // module version is too low
        SFNT_Err_Invalid_Argument, // invalid argument
        SFNT_Err_Unimplemented_Feature, // unimplemented feature
        SFNT_Err_Invalid_Table, // broken table
        SFNT_Err_Invalid_Offset, // broken offset within table
        SFNT_Err_Array_Too_Large, // array allocation size too large
        SFNT_Err_Missing_Module, // missing module
        SFNT_Err_Missing_Property, // missing property
        /// <summary>
        /// Explicit base 0x10; values 0x0D to 0x0F are unused.
        /// </summary>
        SFNT_Err_Invalid_Glyph_Index = 0x10, // invalid glyph index
        SFNT_Err_Invalid_Character_Code, // invalid character code
        SFNT_Err_Invalid_Glyph_Format, // unsupported glyph image format
        SFNT_Err_Cannot_Render_Glyph, // cannot render this glyph format
        SFNT_Err_Invalid_Outline, // invalid outline
        SFNT_Err_Invalid_Composite, // invalid composite glyph
        SFNT_Err_Too_Many_Hints, // too many hints
        SFNT_Err_Invalid_Pixel_Size, // invalid pixel size

        /// <summary>
        /// Handle errors start at 0x20.
        /// </summary>
        SFNT_Err_Invalid_Handle = 0x20, // invalid object handle
        SFNT_Err_Invalid_Library_Handle, // invalid library handle
        SFNT_Err_Invalid_Driver_Handle, // invalid module handle
        SFNT_Err_Invalid_Face_Handle, // invalid face handle
        SFNT_Err_Invalid_Size_Handle, // invalid size handle
        SFNT_Err_Invalid_Slot_Handle, // invalid glyph slot handle
        SFNT_Err_Invalid_CharMap_Handle, // invalid character map handle
        SFNT_Err_Invalid_Cache_Handle, // invalid cache manager handle
        SFNT_Err_Invalid_Stream_Handle, // invalid stream handle

        SFNT_Err_Too_Many_Drivers = 0x30, // too many modules
        SFNT_Err_Too_Many_Extensions, // too many extensions

        SFNT_Err_Out_Of_Memory = 0x40, // out of memory
        SFNT_Err_Unlisted_Object, // unlisted object

        /// <summary>
        /// Starts at 0x51; 0x50 is unused.
        /// </summary>
        SFNT_Err_Cannot_Open_Stream = 0x51, // cannot open stream
        SFNT_Err_Invalid_Stream_Seek, // invalid stream seek
        SFNT_Err_Invalid_Stream_Skip, // invalid stream skip
        SFNT_Err_Invalid_Stream_Read, // invalid stream read
        SFNT_Err_Invalid_Stream_Operation, // invalid stream operation
        SFNT_Err_Invalid_Frame_Operation, // invalid frame operation
        SFNT_Err_Nested_Frame_Access, // nested frame access
        SFNT_Err_Invalid_Frame_Read, // invalid frame read

        SFNT_Err_Raster_Uninitialized = 0x60, // raster uninitialized
        SFNT_Err_Raster_Corrupted, // raster corrupted
        SFNT_Err_Raster_Overflow, // raster overflow
        SFNT_Err_Raster_Negative_Height, // negative height while rastering

        SFNT_Err_Too_Many_Caches = 0x70, // too many registered caches

        /// <summary>
        /// One run from 0x80 through 0x9A. The table-missing codes in it have the values 0x8E to
        /// 0x94.
        /// </summary>
        SFNT_Err_Invalid_Opcode = 0x80, // invalid opcode
        SFNT_Err_Too_Few_Arguments, // too few arguments
        SFNT_Err_Stack_Overflow, // stack overflow
        SFNT_Err_Code_Overflow, // code overflow
        SFNT_Err_Bad_Argument, // bad argument
        SFNT_Err_Divide_By_Zero, // division by zero
        SFNT_Err_Invalid_Reference, // invalid reference
        SFNT_Err_Debug_OpCode, // found debug opcode
        SFNT_Err_ENDF_In_Exec_Stream, // found ENDF opcode in execution stream
        SFNT_Err_Nested_DEFS, // nested DEFS
        SFNT_Err_Invalid_CodeRange, // invalid code range
        SFNT_Err_Execution_Too_Long, // execution context too long
        SFNT_Err_Too_Many_Function_Defs, // too many function definitions
        SFNT_Err_Too_Many_Instruction_Defs, // too many instruction definitions
        /// <summary>
        /// Has the value 0x8E. It is the general case beside the specific table-missing codes that
        /// follow.
        /// </summary>
        SFNT_Err_Table_Missing, // SFNT table missing
        SFNT_Err_Horiz_Header_Missing, // horizontal header (hhea) table missing
        SFNT_Err_Locations_Missing, // locations (loca) table missing
        SFNT_Err_Name_Table_Missing, // name table missing
        SFNT_Err_CMap_Table_Missing, // character map (cmap) table missing
        SFNT_Err_Hmtx_Table_Missing, // horizontal metrics (hmtx) table missing
        SFNT_Err_Post_Table_Missing, // PostScript (post) table missing
        SFNT_Err_Invalid_Horiz_Metrics, // invalid horizontal metrics
        SFNT_Err_Invalid_CharMap_Format, // invalid character map (cmap) format
        SFNT_Err_Invalid_PPem, // invalid ppem value
        SFNT_Err_Invalid_Vert_Metrics, // invalid vertical metrics
        SFNT_Err_Could_Not_Find_Context, // could not find context
        SFNT_Err_Invalid_Post_Table_Format, // invalid PostScript (post) table format
        SFNT_Err_Invalid_Post_Table, // invalid PostScript (post) table

        /// <summary>
        /// Explicit base 0xA0.
        /// </summary>
        SFNT_Err_Syntax_Error = 0xA0, // opcode syntax error
        SFNT_Err_Stack_Underflow, // argument stack underflow
        SFNT_Err_Ignore, // ignore glyph
        SFNT_Err_No_Unicode_Glyph_Name, // no Unicode glyph name found

        /// <summary>
        /// Field errors run from 0xB0 to 0xBA.
        /// </summary>
        SFNT_Err_Missing_Startfont_Field = 0xB0, // `STARTFONT' field missing
        SFNT_Err_Missing_Font_Field, // `FONT' field missing
        SFNT_Err_Missing_Size_Field, // `SIZE' field missing
        SFNT_Err_Missing_Fontboundingbox_Field, // `FONTBOUNDINGBOX' field missing
        SFNT_Err_Missing_Chars_Field, // `CHARS' field missing
        SFNT_Err_Missing_Startchar_Field, // `STARTCHAR' field missing
        SFNT_Err_Missing_Encoding_Field, // `ENCODING' field missing
        SFNT_Err_Missing_Bbx_Field, // `BBX' field missing
        SFNT_Err_Bbx_Too_Big, // `BBX' too big
        SFNT_Err_Corrupted_Font_Header, // Font header corrupted or missing fields
        SFNT_Err_Corrupted_Font_Glyphs, // Font glyphs corrupted or missing fields

        /// <summary>
        /// One past the last code, 0xBB. It is not an error.
        /// </summary>
        SFNT_Err_Max // counter; do not use
    }
}
