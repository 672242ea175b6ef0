using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Skips its content on the first page it is laid out on, and shows it from then on.
/// </summary>
internal sealed class BlockTwoNode : LayoutComponentBase
{
    private bool isSkipped;

    public BlockTwoNode(DocumentContext context)
        : base(context)
    {
    }

    public override void Prepare()
    {
        isSkipped = false;
    }

    public override LayoutResult Measure(PdfSize availableSize)
    {
        if (!isSkipped)
            return LayoutResult.Empty();

        return base.Measure(availableSize);
    }

    public override void Draw(PdfSize availableSize)
    {
        if (isSkipped)
            base.Draw(availableSize);

        isSkipped = true;
    }
}
