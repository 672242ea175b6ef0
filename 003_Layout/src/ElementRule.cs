using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Creates content for the space it is given, each time the content is measured or drawn.
/// </summary>
internal delegate LayoutNode ElementRule(PdfSize availableSize);
