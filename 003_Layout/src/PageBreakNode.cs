using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Unconstrained content: measured without size limits and taking no space of its own.
/// </summary>
internal sealed class PageBreakNode : LayoutComponentBase
{
    public PageBreakNode(DocumentContext context)
        : base(context)
    {
    }

    public override LayoutResult Measure(PdfSize availableSize)
    {
        LayoutResult result = base.Measure(LayoutOptions.Default);
        if (result.RequiresMoreSpace())
            return result;

        return result.WithSize(0, 0);
    }

    public override void Draw(PdfSize availableSize)
    {
        LayoutResult result = ChildNode.Measure(LayoutOptions.Default);
        if (result.RequiresMoreSpace())
            return;

        ChildNode.Draw((PdfSize)result);
    }
}
