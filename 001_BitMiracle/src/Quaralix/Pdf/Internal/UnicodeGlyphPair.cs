namespace BitMiracle.Quaralix.Pdf.Internal
{
    /// <summary>
    /// Glyph description wrapper class.
    /// </summary>
    class UnicodeGlyphPair
    {       
        /// <summary>
        /// Initializes a new instance of the <see cref="UnicodeGlyphPair"/> class.
        /// </summary>
        public UnicodeGlyphPair()
        {
            set(0, string.Empty);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnicodeGlyphPair"/> class.
        /// </summary>
        /// <param name="unicode">An unicode code.</param>
        /// <param name="glyphName">Glyph name.</param>
        public UnicodeGlyphPair(ushort unicode, string glyphName)
        {
            set(unicode, glyphName);
        }

        /// <summary>
        /// Gets unicode code of glyph.
        /// </summary>
        /// <returns>Unicode code of glyph.</returns>
        public ushort GetUnicode()
        {
            // The code is a ushort, so only values up to 0xFFFF can be held.
            return m_unicode;
        }

        /// <summary>
        /// Gets glyph name.
        /// </summary>
        /// <returns>Glyph name</returns>
        public string GetGlyphName()
        {
            return m_glyphName;
        }

        /// <summary>
        /// No validation is done, so glyphName is stored as given, including null.
        /// </summary>
        void set(ushort unicode, string glyphName)
        {
            m_unicode = unicode;
            m_glyphName = glyphName;
        }

        /// <summary>
        /// Holds unicode value of glyph.
        /// </summary>
        private ushort m_unicode;

        /// <summary>
        /// Holds glyph name.
        /// </summary>
        private string m_glyphName;
    }
}
