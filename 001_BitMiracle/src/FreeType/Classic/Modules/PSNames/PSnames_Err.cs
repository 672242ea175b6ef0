namespace BitMiracle.FreeType.Classic.Modules.PSNames
{
    /// <summary>
    /// Error codes of the glyph-name module. This list matches the other module error lists value
    /// for value, so a code means the same thing whichever module returns it.
    /// </summary>
    internal enum PSnames_Err
    {
        /// <summary>
        /// Zero is success and must stay 0.
        /// </summary>
        PSnames_Err_Ok = 0, // no error
        PSnames_Err_Cannot_Open_Resource, // could not open resource
        PSnames_Err_Unknown_File_Format, // unknown file format
        PSnames_Err_Invalid_File_Format, // broken file
        PSnames_Err_Invalid_Version, // invalid FreeType version
        PSnames_Err_Lower_Module_Version, // module version is too low
        PSnames_Err_Invalid_Argument, // invalid argument
        PSnames_Err_Unimplemented_Feature, // unimplemented feature
        PSnames_Err_Invalid_Table, // broken table
        PSnames_Err_Invalid_Offset, // broken offset within table
        PSnames_Err_Array_Too_Large, // array allocation size too large
        PSnames_Err_Missing_Module, // missing module
        PSnames_Err_Missing_Property, // missing property
        /// <summary>
        /// Explicit base 0x10; the general group ends at 0x0C.
        /// </summary>
        PSnames_Err_Invalid_Glyph_Index = 0x10, // invalid glyph index
        PSnames_Err_Invalid_Character_Code, // invalid character code
        PSnames_Err_Invalid_Glyph_Format, // unsupported glyph image format
        PSnames_Err_Cannot_Render_Glyph, // cannot render this glyph format
        PSnames_Err_Invalid_Outline, // invalid outline
        PSnames_Err_Invalid_Composite, // invalid composite glyph
        PSnames_Err_Too_Many_Hints, // too many hints
        PSnames_Err_Invalid_Pixel_Size, // invalid pixel size

        /// <summary>
        /// Handle errors start at 0x20.
        /// </summary>
        PSnames_Err_Invalid_Handle = 0x20, // invalid object handle
        PSnames_Err_Invalid_Library_Handle, // invalid library handle
        PSnames_Err_Invalid_Driver_Handle, // invalid module handle
        PSnames_Err_Invalid_Face_Handle, // invalid face handle
        PSnames_Err_Invalid_Size_Handle, // invalid size handle
        PSnames_Err_Invalid_Slot_Handle, // invalid glyph slot handle
        PSnames_Err_Invalid_CharMap_Handle, // invalid character map handle
        PSnames_Err_Invalid_Cache_Handle, // invalid cache manager handle
        PSnames_Err_Invalid_Stream_Handle, // invalid stream handle

        PSnames_Err_Too_Many_Drivers = 0x30, // too many modules
        PSnames_Err_Too_Many_Extensions, // too many extensions

        PSnames_Err_Out_Of_Memory = 0x40, // out of memory
        PSnames_Err_Unlisted_Object, // unlisted object

        /// <summary>
        /// Starts at 0x51, leaving 0x50 unused.
        /// </summary>
        PSnames_Err_Cannot_Open_Stream = 0x51, // cannot open stream
        PSnames_Err_Invalid_Stream_Seek, // invalid stream seek
        PSnames_Err_Invalid_Stream_Skip, // invalid stream skip
        PSnames_Err_Invalid_Stream_Read, // invalid stream read
        PSnames_Err_Invalid_Stream_Operation, // invalid stream operation
        PSnames_Err_Invalid_Frame_Operation, // invalid frame operation
        PSnames_Err_Nested_Frame_Access, // nested frame access
        PSnames_Err_Invalid_Frame_Read, // invalid frame read

        /// <summary>
        /// Raster errors occupy 0x60 to 0x63.
        /// </summary>
        PSnames_Err_Raster_Uninitialized = 0x60, // raster uninitialized
        PSnames_Err_Raster_Corrupted, // raster corrupted
        PSnames_Err_Raster_Overflow, // raster overflow
        PSnames_Err_Raster_Negative_Height, // negative height while rastering

        PSnames_Err_Too_Many_Caches = 0x70, // too many registered caches

        /// <summary>
        /// One run from 0x80 through 0x9A. An insertion here renumbers every later member of the
        /// run.
        /// </summary>
        PSnames_Err_Invalid_Opcode = 0x80, // invalid opcode
        PSnames_Err_Too_Few_Arguments, // too few arguments
        PSnames_Err_Stack_Overflow, // stack overflow
        PSnames_Err_Code_Overflow, // code overflow
        PSnames_Err_Bad_Argument, // bad argument
        PSnames_Err_Divide_By_Zero, // division by zero
        PSnames_Err_Invalid_Reference, // invalid reference
        PSnames_Err_Debug_OpCode, // found debug opcode
        PSnames_Err_ENDF_In_Exec_Stream, // found ENDF opcode in execution stream
        PSnames_Err_Nested_DEFS, // nested DEFS
        PSnames_Err_Invalid_CodeRange, // invalid code range
        PSnames_Err_Execution_Too_Long, // execution context too long
        PSnames_Err_Too_Many_Function_Defs, // too many function definitions
        PSnames_Err_Too_Many_Instruction_Defs, // too many instruction definitions
        PSnames_Err_Table_Missing, // SFNT table missing
        PSnames_Err_Horiz_Header_Missing, // horizontal header (hhea) table missing
        PSnames_Err_Locations_Missing, // locations (loca) table missing
        PSnames_Err_Name_Table_Missing, // name table missing
        PSnames_Err_CMap_Table_Missing, // character map (cmap) table missing
        PSnames_Err_Hmtx_Table_Missing, // horizontal metrics (hmtx) table missing
        PSnames_Err_Post_Table_Missing, // PostScript (post) table missing
        PSnames_Err_Invalid_Horiz_Metrics, // invalid horizontal metrics
        PSnames_Err_Invalid_CharMap_Format, // invalid character map (cmap) format
        PSnames_Err_Invalid_PPem, // invalid ppem value
        PSnames_Err_Invalid_Vert_Metrics, // invalid vertical metrics
        PSnames_Err_Could_Not_Find_Context, // could not find context
        PSnames_Err_Invalid_Post_Table_Format, // invalid PostScript (post) table format
        PSnames_Err_Invalid_Post_Table, // invalid PostScript (post) table

        /// <summary>
        /// Explicit base 0xA0 keeps this group fixed whatever happens to the 0x80 run.
        /// </summary>
        PSnames_Err_Syntax_Error = 0xA0, // opcode syntax error
        PSnames_Err_Stack_Underflow, // argument stack underflow
        PSnames_Err_Ignore, // ignore glyph
        /// <summary>
        /// Has the value 0xA3.
        /// </summary>
        PSnames_Err_No_Unicode_Glyph_Name, // no Unicode glyph name found

        /// <summary>
        /// Field errors run from 0xB0 to 0xBA.
        /// </summary>
        PSnames_Err_Missing_Startfont_Field = 0xB0, // `STARTFONT' field missing
        PSnames_Err_Missing_Font_Field, // `FONT' field missing
        PSnames_Err_Missing_Size_Field, // `SIZE' field missing
        PSnames_Err_Missing_Fontboundingbox_Field, // `FONTBOUNDINGBOX' field missing
        PSnames_Err_Missing_Chars_Field, // `CHARS' field missing
        PSnames_Err_Missing_Startchar_Field, // `STARTCHAR' field missing
        PSnames_Err_Missing_Encoding_Field, // `ENCODING' field missing
        PSnames_Err_Missing_Bbx_Field, // `BBX' field missing
        PSnames_Err_Bbx_Too_Big, // `BBX' too big
        PSnames_Err_Corrupted_Font_Header, // Font header corrupted or missing fields
        PSnames_Err_Corrupted_Font_Glyphs, // Font glyphs corrupted or missing fields

        /// <summary>
        /// One past the last code, 0xBB. It is a bound only, not an error.
        /// </summary>
        PSnames_Err_Max // counter; do not use
    }
}
