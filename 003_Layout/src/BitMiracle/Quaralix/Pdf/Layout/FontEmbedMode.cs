namespace BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// How a font is embedded in the document.
/// </summary>
public enum FontEmbedMode
{
    /// <summary>
    /// The whole font is embedded.
    /// </summary>
    EmbedAllGlyphs,

    /// <summary>
    /// Only the glyphs the document uses are embedded.
    /// </summary>
    EmbedUsedGlyphs,

    /// <summary>
    /// The font is not embedded.
    /// </summary>
    DoNotEmbed,
}
