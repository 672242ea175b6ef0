namespace BitMiracle.Quaralix.Pdf.Internal.Fonts.Simple
{
    /// <summary>
    /// The glyph a character code selects: a glyph index in the font program, or a glyph name
    /// (Type 1 and Type 3 fonts, and encodings that name glyphs).
    /// </summary>
    internal sealed partial class Glyph
    {
        private readonly int m_index;
        private readonly string m_name;

        public Glyph(int index)
        {
            m_index = index;
        }

        public Glyph(string name)
        {
            m_name = name;
        }

        /// <summary>
        /// A named glyph whose index in the font program is known.
        /// </summary>
        public Glyph(string name, int index)
        {
            m_name = name;
            m_index = index;
        }

        /// <summary>
        /// The glyph index; for a named glyph, its index in the font program where known,
        /// else 0 (.notdef).
        /// </summary>
        public int Index
        {
            get { return m_index; }
        }

        /// <summary>
        /// The glyph name, or null for a glyph given by index.
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }

        public bool Named
        {
            get { return m_name != null; }
        }
    }
}
