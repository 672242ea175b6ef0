/// <summary>
/// Sets the text style of everything below it; values it leaves unset come from above.
/// </summary>
internal sealed class TextStyleNode : LayoutComponentBase
{
    public TextStyleNode(DocumentContext context, TextStyleModel style)
        : base(context)
    {
        Style = style;
    }

    public TextStyleModel Style { get; }
}
