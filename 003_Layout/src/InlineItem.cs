/// <summary>
/// One item of an inline container.
/// </summary>
internal sealed class InlineItem : LayoutComponentBase
{
    public InlineItem(DocumentContext context)
        : base(context)
    {
    }
}
