/// <summary>
/// A node that keeps the text style in effect for content it creates while the layout runs.
/// </summary>
internal interface FontElement
{
    TextStyleModel Style { get; set; }
}
