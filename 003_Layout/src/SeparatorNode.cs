using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Stops paging of its content: what fits on the current page is drawn and the rest is dropped.
/// </summary>
internal sealed class SeparatorNode : LayoutComponentBase
{
    public SeparatorNode(DocumentContext context)
        : base(context)
    {
    }

    public override LayoutResult Measure(PdfSize availableSize)
    {
        LayoutResult result = base.Measure(availableSize);
        if (result.RequiresMoreSpace())
            return LayoutResult.Empty();

        return LayoutResult.Complete(result.Width, result.Height);
    }

    public override void Draw(PdfSize availableSize)
    {
        if (ChildNode.Measure(availableSize).RequiresMoreSpace())
            return;

        base.Draw(availableSize);
    }
}
