using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Constants of the layout.
/// </summary>
internal static class LayoutOptions
{
    /// <summary>
    /// Sizes closer than this are equal.
    /// </summary>
    public const double Epsilon = 0.001;

    /// <summary>
    /// The space the root is measured in: the largest page a PDF may have. Each page sets its own
    /// size inside it.
    /// </summary>
    public static readonly PdfSize Default = new PdfSize(14400, 14400);
}
