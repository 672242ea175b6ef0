/// <summary>
/// A plain container: its content takes the space as it is.
/// </summary>
internal class ContainerNode : LayoutComponentBase
{
    public ContainerNode(DocumentContext context)
        : base(context)
    {
    }
}
