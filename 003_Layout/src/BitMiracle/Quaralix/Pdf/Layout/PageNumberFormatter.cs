namespace BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// Turns a page number into text.
/// </summary>
/// <param name="pageNumber">The page number, or <c>null</c> while it is not known.</param>
/// <returns>The text to show.</returns>
public delegate string PageNumberFormatter(int? pageNumber);
