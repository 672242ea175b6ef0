using BitMiracle.Quaralix.Pdf;

/// <summary>
/// A page break: it ends the current page once, and takes no space afterwards.
/// </summary>
internal sealed class DeferredNode : LayoutNode
{
    private bool isDone;

    public override void Prepare()
    {
        isDone = false;
    }

    public override LayoutResult Measure(PdfSize availableSize)
    {
        if (isDone)
            return LayoutResult.Empty();

        return LayoutResult.Partial(0, 0);
    }

    public override void Draw(PdfSize availableSize)
    {
        isDone = true;
    }
}
