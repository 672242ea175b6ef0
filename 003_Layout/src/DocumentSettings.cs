using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Builder settings that the layout itself uses.
/// </summary>
internal sealed class DocumentSettings
{
    public PdfMissingGlyphMapper MissingGlyphMapper { get; set; }

    /// <summary>
    /// When set, the layout keeps a trace of measured nodes for overflow errors.
    /// </summary>
    public bool IsDebugEnabled { get; set; }
}
