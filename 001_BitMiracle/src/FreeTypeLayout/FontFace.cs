using BitMiracle.FreeType.Classic;

namespace BitMiracle.FreeTypeLayout
{
	/// <summary>
	/// A font face for text layout, over one FreeType face. The face is not owned: its owner frees
	/// it.
	/// </summary>
	internal partial class FontFace
	{
		private readonly FT_Face m_face;

		public FontFace(FT_Face face)
		{
			m_face = face;
		}

		/// <summary>
		/// The FreeType face.
		/// </summary>
		public FT_Face Impl
		{
			get { return m_face; }
		}
	}
}
