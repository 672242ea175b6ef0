using BitMiracle.Quaralix.Pdf;

/// <summary>
/// A node with no content; containers start with it.
/// </summary>
internal sealed class EmptyNode : LayoutNode
{
    private static readonly EmptyNode instance = new EmptyNode();

    private EmptyNode()
    {
    }

    public static EmptyNode Instance => instance;

    public override LayoutResult Measure(PdfSize availableSize)
    {
        return LayoutResult.Empty();
    }

    public override void Draw(PdfSize availableSize)
    {
    }
}
