using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Moves its content to the next page when the content would be split and less than the set
/// height is left.
/// </summary>
internal sealed class DpiNode : LayoutComponentBase
{
    private readonly double minHeight;

    public DpiNode(DocumentContext context, double minHeight)
        : base(context)
    {
        this.minHeight = minHeight;
    }

    public override LayoutResult Measure(PdfSize availableSize)
    {
        LayoutResult result = base.Measure(availableSize);
        if (result.IsPartial() && availableSize.Height < minHeight)
            return LayoutResult.MoreSpace();

        return result;
    }
}
