namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// Chooses what to show in place of a character that a font has no glyph for.
    /// </summary>
    public abstract class PdfMissingGlyphMapper
    {
        /// <summary>
        /// Creates the mapper.
        /// </summary>
        protected PdfMissingGlyphMapper()
        {
        }

        /// <summary>
        /// The text to show instead of the character, in the same font.
        /// </summary>
        /// <param name="font">The font without a glyph for the character.</param>
        /// <param name="character">The character (a surrogate pair for a character outside the
        /// Basic Multilingual Plane).</param>
        /// <returns>The replacement text; <b>null</b> or an empty string leaves the character
        /// out.</returns>
        public abstract string Map(PdfFont font, string character);
    }
}
