namespace BitMiracle.FreeType.Classic.Modules.Raster
{
    /// <summary>
    /// Error codes of the rasterizer, with the same grouping and values as the other module error
    /// lists.
    /// </summary>
    internal enum Raster_Err
    {
        /// <summary>
        /// Zero is success and must stay 0.
        /// </summary>
        Raster_Err_Ok = 0, // no error
        Raster_Err_Cannot_Open_Resource, // could not open resource
        Raster_Err_Unknown_File_Format, // unknown file format
        Raster_Err_Invalid_File_Format, // broken file
        Raster_Err_Invalid_Version, // invalid FreeType version
        Raster_Err_Lower_Module_Version, // module version is too low
        Raster_Err_Invalid_Argument, // invalid argument
        Raster_Err_Unimplemented_Feature, // unimplemented feature
        Raster_Err_Invalid_Table, // broken table
        Raster_Err_Invalid_Offset, // broken offset within table
        Raster_Err_Array_Too_Large, // array allocation size too large
        Raster_Err_Missing_Module, // missing module
        Raster_Err_Missing_Property, // missing property
        /// <summary>
        /// Explicit group bases keep each group's codes fixed when the group before it changes
        /// size.
        /// </summary>
        Raster_Err_Invalid_Glyph_Index = 0x10, // invalid glyph index
        Raster_Err_Invalid_Character_Code, // invalid character code
        Raster_Err_Invalid_Glyph_Format, // unsupported glyph image format
        Raster_Err_Cannot_Render_Glyph, // cannot render this glyph format
        Raster_Err_Invalid_Outline, // invalid outline
        Raster_Err_Invalid_Composite, // invalid composite glyph
        Raster_Err_Too_Many_Hints, // too many hints
        Raster_Err_Invalid_Pixel_Size, // invalid pixel size

        /// <summary>
        /// Handle errors start at 0x20.
        /// </summary>
        Raster_Err_Invalid_Handle = 0x20, // invalid object handle
        Raster_Err_Invalid_Library_Handle, // invalid library handle
        Raster_Err_Invalid_Driver_Handle, // invalid module handle
        Raster_Err_Invalid_Face_Handle, // invalid face handle
        Raster_Err_Invalid_Size_Handle, // invalid size handle
        Raster_Err_Invalid_Slot_Handle, // invalid glyph slot handle
        Raster_Err_Invalid_CharMap_Handle, // invalid character map handle
        Raster_Err_Invalid_Cache_Handle, // invalid cache manager handle
        Raster_Err_Invalid_Stream_Handle, // invalid stream handle

        Raster_Err_Too_Many_Drivers = 0x30, // too many modules
        Raster_Err_Too_Many_Extensions, // too many extensions

        Raster_Err_Out_Of_Memory = 0x40, // out of memory
        Raster_Err_Unlisted_Object, // unlisted object

        /// <summary>
        /// Starts at 0x51; 0x50 is unused.
        /// </summary>
        Raster_Err_Cannot_Open_Stream = 0x51, // cannot open stream
        Raster_Err_Invalid_Stream_Seek, // invalid stream seek
        Raster_Err_Invalid_Stream_Skip, // invalid stream skip
        Raster_Err_Invalid_Stream_Read, // invalid stream read
        Raster_Err_Invalid_Stream_Operation, // invalid stream operation
        Raster_Err_Invalid_Frame_Operation, // invalid frame operation
        Raster_Err_Nested_Frame_Access, // nested frame access
        Raster_Err_Invalid_Frame_Read, // invalid frame read

        /// <summary>
        /// These codes, 0x60 to 0x63, are the ones specific to rastering.
        /// </summary>
        Raster_Err_Raster_Uninitialized = 0x60, // raster uninitialized
        Raster_Err_Raster_Corrupted, // raster corrupted
        Raster_Err_Raster_Overflow, // raster overflow
        Raster_Err_Raster_Negative_Height, // negative height while rastering

        Raster_Err_Too_Many_Caches = 0x70, // too many registered caches

        /// <summary>
        /// One run from 0x80 through 0x9A. Order here fixes the values.
        /// </summary>
        Raster_Err_Invalid_Opcode = 0x80, // invalid opcode
        Raster_Err_Too_Few_Arguments, // too few arguments
        Raster_Err_Stack_Overflow, // stack overflow
        Raster_Err_Code_Overflow, // code overflow
        Raster_Err_Bad_Argument, // bad argument
        Raster_Err_Divide_By_Zero, // division by zero
        Raster_Err_Invalid_Reference, // invalid reference
        Raster_Err_Debug_OpCode, // found debug opcode
        Raster_Err_ENDF_In_Exec_Stream, // found ENDF opcode in execution stream
        Raster_Err_Nested_DEFS, // nested DEFS
        Raster_Err_Invalid_CodeRange, // invalid code range
        Raster_Err_Execution_Too_Long, // execution context too long
        Raster_Err_Too_Many_Function_Defs, // too many function definitions
        Raster_Err_Too_Many_Instruction_Defs, // too many instruction definitions
        Raster_Err_Table_Missing, // SFNT table missing
        Raster_Err_Horiz_Header_Missing, // horizontal header (hhea) table missing
        Raster_Err_Locations_Missing, // locations (loca) table missing
        Raster_Err_Name_Table_Missing, // name table missing
        Raster_Err_CMap_Table_Missing, // character map (cmap) table missing
        Raster_Err_Hmtx_Table_Missing, // horizontal metrics (hmtx) table missing
        Raster_Err_Post_Table_Missing, // PostScript (post) table missing
        Raster_Err_Invalid_Horiz_Metrics, // invalid horizontal metrics
        Raster_Err_Invalid_CharMap_Format, // invalid character map (cmap) format
        Raster_Err_Invalid_PPem, // invalid ppem value
        Raster_Err_Invalid_Vert_Metrics, // invalid vertical metrics
        Raster_Err_Could_Not_Find_Context, // could not find context
        Raster_Err_Invalid_Post_Table_Format, // invalid PostScript (post) table format
        Raster_Err_Invalid_Post_Table, // invalid PostScript (post) table

        /// <summary>
        /// Explicit base 0xA0.
        /// </summary>
        Raster_Err_Syntax_Error = 0xA0, // opcode syntax error
        Raster_Err_Stack_Underflow, // argument stack underflow
        Raster_Err_Ignore, // ignore glyph
        Raster_Err_No_Unicode_Glyph_Name, // no Unicode glyph name found

        /// <summary>
        /// Field errors run from 0xB0 to 0xBA.
        /// </summary>
        Raster_Err_Missing_Startfont_Field = 0xB0, // `STARTFONT' field missing
        Raster_Err_Missing_Font_Field, // `FONT' field missing
        Raster_Err_Missing_Size_Field, // `SIZE' field missing
        Raster_Err_Missing_Fontboundingbox_Field, // `FONTBOUNDINGBOX' field missing
        Raster_Err_Missing_Chars_Field, // `CHARS' field missing
        Raster_Err_Missing_Startchar_Field, // `STARTCHAR' field missing
        Raster_Err_Missing_Encoding_Field, // `ENCODING' field missing
        Raster_Err_Missing_Bbx_Field, // `BBX' field missing
        Raster_Err_Bbx_Too_Big, // `BBX' too big
        Raster_Err_Corrupted_Font_Header, // Font header corrupted or missing fields
        Raster_Err_Corrupted_Font_Glyphs, // Font glyphs corrupted or missing fields

        /// <summary>
        /// Has the value 0xBB. It is an end marker, not an error code.
        /// </summary>
        Raster_Err_Max // counter; do not use
    }
}
