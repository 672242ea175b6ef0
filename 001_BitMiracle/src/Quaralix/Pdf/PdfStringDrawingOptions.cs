namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// Options for drawing a string on a canvas.
    /// </summary>
    public sealed partial class PdfStringDrawingOptions
    {
        /// <summary>
        /// Gives replacements for the characters the font has no glyph for. Without it such
        /// characters are left out.
        /// </summary>
        public PdfMissingGlyphMapper MissingGlyphHandler { get; set; }
    }
}
