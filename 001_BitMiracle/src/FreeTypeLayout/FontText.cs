using BitMiracle.FreeType.Classic;

namespace BitMiracle.FreeTypeLayout
{
	/// <summary>
	/// A run of glyphs of one font face, given by glyph index or by glyph name.
	/// </summary>
	internal partial class FontText
	{
		private readonly FontFace m_face;
		private readonly int[] m_glyphIndexes;

		public FontText(FontFace face, int[] glyphIndexes)
		{
			m_face = face;
			m_glyphIndexes = glyphIndexes;
		}

		/// <summary>
		/// Glyph names are looked up in the face; a name the face does not know gives glyph 0.
		/// </summary>
		public FontText(FontFace face, string[] glyphNames)
		{
			m_face = face;
			m_glyphIndexes = new int[glyphNames.Length];
			for (int i = 0; i < glyphNames.Length; i++)
				m_glyphIndexes[i] = FT_Face.FT_Get_Name_Index(face.Impl, glyphNames[i]);
		}

		public FontFace Face
		{
			get { return m_face; }
		}

		public int[] GetGlyphIndexes()
		{
			return m_glyphIndexes;
		}
	}
}
