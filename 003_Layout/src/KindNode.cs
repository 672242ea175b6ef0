/// <summary>
/// Sets the layout direction of everything below it.
/// </summary>
internal sealed class KindNode : LayoutComponentBase
{
    public KindNode(DocumentContext context)
        : base(context)
    {
    }

    public LayoutDirection Kind { get; set; }
}
