/*
 * Auto-fitter error codes grouped by high nibble: each group opens with an explicit value and
 * later members count up by one, so member order inside a group fixes every value.
 */
namespace BitMiracle.FreeType.Classic.Modules.Autofit
{
	internal enum AF_Err
	{
		AF_Err_Ok,
		AF_Err_Cannot_Open_Resource,
		AF_Err_Unknown_File_Format,
		AF_Err_Invalid_File_Format,
		AF_Err_Invalid_Version,
		AF_Err_Lower_Module_Version,
		AF_Err_Invalid_Argument,
		AF_Err_Unimplemented_Feature,
		AF_Err_Invalid_Table,
		AF_Err_Invalid_Offset,
		AF_Err_Array_Too_Large,
		AF_Err_Missing_Module,
		AF_Err_Missing_Property,

		/// <summary>
		/// Glyph and character errors start at 0x10; the generic run above ends at
		/// Missing_Property, 0x0C, leaving 0x0D to 0x0F unused.
		/// </summary>
		AF_Err_Invalid_Glyph_Index = 0x10,
		AF_Err_Invalid_Character_Code,
		AF_Err_Invalid_Glyph_Format,
		AF_Err_Cannot_Render_Glyph,
		AF_Err_Invalid_Outline,
		AF_Err_Invalid_Composite,
		AF_Err_Too_Many_Hints,
		AF_Err_Invalid_Pixel_Size,

		/// <summary>
		/// Handle errors run from 0x20 to Invalid_Stream_Handle at 0x28.
		/// </summary>
		AF_Err_Invalid_Handle = 0x20,
		AF_Err_Invalid_Library_Handle,
		AF_Err_Invalid_Driver_Handle,
		AF_Err_Invalid_Face_Handle,
		AF_Err_Invalid_Size_Handle,
		AF_Err_Invalid_Slot_Handle,
		AF_Err_Invalid_CharMap_Handle,
		AF_Err_Invalid_Cache_Handle,
		AF_Err_Invalid_Stream_Handle,

		AF_Err_Too_Many_Drivers = 0x30,
		AF_Err_Too_Many_Extensions,

		AF_Err_Out_Of_Memory = 0x40,
		AF_Err_Unlisted_Object,

		/// <summary>
		/// Stream errors begin at 0x51, not 0x50, so Invalid_Stream_Read is 0x54 and
		/// Invalid_Frame_Read is 0x58.
		/// </summary>
		AF_Err_Cannot_Open_Stream = 0x51,
		AF_Err_Invalid_Stream_Seek,
		AF_Err_Invalid_Stream_Skip,
		AF_Err_Invalid_Stream_Read,
		AF_Err_Invalid_Stream_Operation,
		AF_Err_Invalid_Frame_Operation,
		AF_Err_Nested_Frame_Access,
		AF_Err_Invalid_Frame_Read,

		AF_Err_Raster_Uninitialized = 0x60,
		AF_Err_Raster_Corrupted,
		AF_Err_Raster_Overflow,
		AF_Err_Raster_Negative_Height,

		AF_Err_Too_Many_Caches = 0x70,

		/// <summary>
		/// This run passes 0x8F: Locations_Missing is 0x90 and Invalid_Post_Table is 0x9B, so
		/// members added here must stay below 0xA0 or they share a value with the next group, which
		/// C# accepts without complaint.
		/// </summary>
		AF_Err_Invalid_Opcode = 0x80,
		AF_Err_Too_Few_Arguments,
		AF_Err_Stack_Overflow,
		AF_Err_Code_Overflow,
		AF_Err_Bad_Argument,
		AF_Err_Divide_By_Zero,
		AF_Err_Invalid_Reference,
		AF_Err_Debug_OpCode,
		AF_Err_ENDF_In_Exec_Stream,
		AF_Err_Nested_DEFS,
		AF_Err_Invalid_CodeRange,
		AF_Err_Execution_Too_Long,
		AF_Err_Too_Many_Function_Defs,
		AF_Err_Too_Many_Instruction_Defs,
		AF_Err_Table_Missing,
		AF_Err_Horiz_Header_Missing,
		AF_Err_Locations_Missing,
		AF_Err_Name_Table_Missing,
		AF_Err_CMap_Table_Missing,
		AF_Err_Hmtx_Table_Missing,
		AF_Err_Post_Table_Missing,
		AF_Err_Invalid_Horiz_Metrics,
		AF_Err_Invalid_CharMap_Format,
		AF_Err_Invalid_PPem,
		AF_Err_Invalid_Vert_Metrics,
		AF_Err_Could_Not_Find_Context,
		AF_Err_Invalid_Post_Table_Format,
		AF_Err_Invalid_Post_Table,

		AF_Err_Syntax_Error = 0xA0,
		AF_Err_Stack_Underflow,
		AF_Err_Ignore,
		AF_Err_No_Unicode_Glyph_Name,

		AF_Err_Missing_Startfont_Field = 0xB0,
		AF_Err_Missing_Font_Field,
		AF_Err_Missing_Size_Field,
		AF_Err_Missing_Fontboundingbox_Field,
		AF_Err_Missing_Chars_Field,
		AF_Err_Missing_Startchar_Field,
		AF_Err_Missing_Encoding_Field,
		AF_Err_Missing_Bbx_Field,
		AF_Err_Bbx_Too_Big,
		AF_Err_Corrupted_Font_Header,
		AF_Err_Corrupted_Font_Glyphs,

		/// <summary>
		/// Max follows Corrupted_Font_Glyphs, 0xBA, so it is 0xBB, one past the last code rather
		/// than a member count.
		/// </summary>
		AF_Err_Max
	}
}
