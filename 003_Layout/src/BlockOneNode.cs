using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Shows its content once: after the content is drawn completely, it takes no space.
/// </summary>
internal sealed class BlockOneNode : LayoutComponentBase
{
    private bool isShown;

    public BlockOneNode(DocumentContext context)
        : base(context)
    {
    }

    public override void Prepare()
    {
        isShown = false;
    }

    public override LayoutResult Measure(PdfSize availableSize)
    {
        if (isShown)
            return LayoutResult.Empty();

        return base.Measure(availableSize);
    }

    public override void Draw(PdfSize availableSize)
    {
        if (isShown)
            return;

        LayoutResult result = ChildNode.Measure(availableSize);
        ChildNode.Draw(availableSize);
        if (result.IsComplete())
            isShown = true;
    }
}
