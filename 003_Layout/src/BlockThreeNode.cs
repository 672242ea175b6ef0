using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Keeps its content whole: content that would be split over pages asks for more space instead.
/// </summary>
internal sealed class BlockThreeNode : LayoutComponentBase
{
    public BlockThreeNode(DocumentContext context)
        : base(context)
    {
    }

    public override LayoutResult Measure(PdfSize availableSize)
    {
        LayoutResult result = base.Measure(availableSize);
        if (result.IsPartial())
            return LayoutResult.MoreSpace();

        return result;
    }
}
