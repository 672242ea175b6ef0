/*
 * Plugs the Type 1 font format into the generic driver framework. The constructor hands the base
 * class the static t1_driver_class table of load, kerning, attach, advance and size-request
 * callbacks. The Create methods build the Type 1 face, size and glyph slot objects. GetInterface
 * resolves a service name against t1_services, whose entries wrap the private static helpers below
 * in delegates. Those helpers cast the incoming FT_Face to T1_Face and read straight from its
 * parsed type1 data, so they only work on faces this driver created.
 */
using System;

using BitMiracle.FreeType.Classic.Modules.Services;

namespace BitMiracle.FreeType.Classic.Modules.Type1
{
	internal class T1_Driver : FT_Driver
	{
		public T1_Driver(FT_Library lib)
			: base(lib, t1_driver_class, 1280)
		{
		}

		public override string Name
		{
			get
			{
				return "type1";
			}
		}

		/// <summary>
		/// Returns driver specific interface for the given name
		/// </summary>
		public override object GetInterface(string name)
		{
			return FT_ServiceDesc.ft_service_list_lookup(t1_services, name);
		}

		/// <summary>
		/// Creates face for this driver.
		/// </summary>
		/// <param name="stream">The font file stream.</param>
		/// <param name="face_index">The index of the face in the font file.</param>
		/// <param name="num_params">The number of extra parameters.</param>
		/// <param name="parameters">Extra parameters passed to the face constructor.</param>
		/// <returns>The created face.</returns>
		public override FT_Face CreateFace(FT_Stream stream, int face_index, int num_params, FT_Parameter[] parameters)
		{
			return new T1_Face(this, stream, face_index, num_params, parameters);
		}

		/// <summary>
		/// Creates size for this driver.
		/// </summary>
		/// <param name="face">Parent face object.</param>
		/// <returns>The created size.</returns>
		public override FT_Size CreateSize(FT_Face face)
		{
			return new T1_Size(face);
		}

		/// <summary>
		/// Creates glyph slot for this driver.
		/// </summary>
		/// <param name="face">Parent face object.</param>
		/// <returns>The created glyph slot.</returns>
		public override FT_GlyphSlot CreateSlot(FT_Face face)
		{
			return new T1_GlyphSlot(this, face);
		}

		/// <summary>
		/// Starts from a zero vector so a face with no attached AFM metrics reports no kerning.
		/// Otherwise the same vector is passed to T1_Face.T1_Get_Kerning with both glyph indices
		/// narrowed to uint.
		/// </summary>
		private static FT_Vector Get_Kerning(FT_Face t1face, long left_glyph, long right_glyph)
		{
			FT_Vector kerning = new FT_Vector();
			kerning.X = 0;
			kerning.Y = 0;

			T1_Face face = (T1_Face)t1face;
			if (face.afm_data != null)
				T1_Face.T1_Get_Kerning(face.afm_data, (uint)left_glyph, (uint)right_glyph, kerning);

			return kerning;
		}

		private static string t1_get_glyph_name(FT_Face face, uint glyph_index)
		{
			T1_Face t1face = (T1_Face)face;
			return t1face.type1.glyph_names[(int)glyph_index];
		}

		/// <summary>
		/// Performs a linear, case-sensitive scan over the first num_glyphs names, so a duplicated
		/// name resolves to its lowest index.
		/// </summary>
		private static uint t1_get_name_index(FT_Face f, string glyph_name)
		{
			T1_Face face = (T1_Face)f;

			for (int n = 0; n < face.type1.num_glyphs; n++)
			{
				string name = face.type1.glyph_names[n];

				if (glyph_name == name)
					return (uint)n;
			}

			// A missing name also returns 0, so callers cannot tell "not found" apart from glyph
			// 0.
			return 0;
		}

		private static string t1_get_ps_name(FT_Face face)
		{
			T1_Face t1face = (T1_Face)face;
			return t1face.type1.font_name;
		}

		private static PS_FontInfo t1_ps_get_font_info(FT_Face face)
		{
			T1_Face t1face = (T1_Face)face;
			return t1face.type1.font_info;
		}

		private static PS_FontExtra t1_ps_get_font_extra(FT_Face face)
		{
			T1_Face t1face = (T1_Face)face;
			return t1face.type1.font_extra;
		}

		/// <summary>
		/// Reports glyph names for every Type 1 face without inspecting the face.
		/// </summary>
		private static bool t1_ps_has_glyph_names(FT_Face face)
		{
			return true;
		}

		private static PS_Private t1_ps_get_font_private(FT_Face face)
		{
			T1_Face t1face = (T1_Face)face;
			return t1face.type1.private_dict;
		}

		/// <summary>
		/// The delegate order must follow the FT_Driver_Class constructor's parameters, because the
		/// arguments are positional.
		/// </summary>
		private static readonly FT_Driver_Class t1_driver_class = new FT_Driver_Class(
			new FT_Slot_LoadFunc(T1_Face.T1_Load_Glyph),
			new FT_Face_GetKerningFunc(Get_Kerning),
			new FT_Face_AttachFunc(T1_Face.T1_Read_Metrics),
			new FT_Face_GetAdvancesFunc(T1_Face.T1_Get_Advances),
			new FT_Size_RequestFunc(T1_Size.T1_Size_Request),
			null
		);

		private static readonly FT_Service_PsInfo t1_service_ps_info = new FT_Service_PsInfo(
			new PS_GetFontInfoFunc(t1_ps_get_font_info),
			new PS_GetFontExtraFunc(t1_ps_get_font_extra),
			new PS_HasGlyphNamesFunc(t1_ps_has_glyph_names),
			new PS_GetFontPrivateFunc(t1_ps_get_font_private),
			null
		);

		private static readonly FT_Service_Kerning t1_service_kerning = new FT_Service_Kerning(
			new FT_Kerning_TrackGetFunc(T1_Face.T1_Get_Track_Kerning)
		);

		private static readonly FT_Service_GlyphDict t1_service_glyph_dict = new FT_Service_GlyphDict(
			new FT_GlyphDict_GetNameFunc(t1_get_glyph_name),
			new FT_GlyphDict_NameIndexFunc(t1_get_name_index)
		);

		private static readonly FT_Service_PsFontName t1_service_ps_name = new FT_Service_PsFontName(
			new FT_PsName_GetFunc(t1_get_ps_name)
		);

		/// <summary>
		/// ft_service_list_lookup receives this array by name, and the entry with a null name marks
		/// its end. The "multi-masters" entry is registered with a null service, so a lookup for
		/// that name yields null.
		/// </summary>
		private static readonly FT_ServiceDesc[] t1_services =
		{
			new FT_ServiceDesc("postscript-font-name", t1_service_ps_name),
			new FT_ServiceDesc("glyph-dict", t1_service_glyph_dict),
			new FT_ServiceDesc("xf86-driver-name", "Type 1"),
			new FT_ServiceDesc("postscript-info", t1_service_ps_info),
			new FT_ServiceDesc("kerning", t1_service_kerning),
			new FT_ServiceDesc("multi-masters", null),
			new FT_ServiceDesc(null, null) // end of the list marker
		};
	}

	/// <summary>
	/// Holds a character-code table as parallel arrays indexed alike, char_index and char_name.
	/// Both arrays start empty rather than null.
	/// </summary>
	internal class T1_Encoding
	{
		public int num_chars;
		public int code_first;
		public int code_last;

		public ushort[] char_index = new ushort[0];
		public string[] char_name = new string[0];
	}
}
