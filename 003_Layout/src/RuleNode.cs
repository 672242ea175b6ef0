using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Scales its content down until it fits the available space.
/// </summary>
internal sealed class RuleNode : LayoutComponentBase
{
    public RuleNode(DocumentContext context)
        : base(context)
    {
    }

    public override LayoutResult Measure(PdfSize availableSize)
    {
        double scale = FindScale(availableSize);
        if (scale <= 0)
            return LayoutResult.MoreSpace();

        LayoutResult result = ChildNode.Measure(Divide(availableSize, scale));
        return result.WithSize(result.Width * scale, result.Height * scale);
    }

    public override void Draw(PdfSize availableSize)
    {
        double scale = FindScale(availableSize);
        if (scale <= 0)
            return;

        Canvas.Scale(scale, scale);
        ChildNode.Draw(Divide(availableSize, scale));
        Canvas.Scale(1 / scale, 1 / scale);
    }

    private static PdfSize Divide(PdfSize size, double scale)
    {
        return new PdfSize(size.Width / scale, size.Height / scale);
    }

    /// <summary>
    /// 1 when the content fits as it is; otherwise the largest scale found by bisection at which
    /// it fits completely, or 0 when it does not fit even very small.
    /// </summary>
    private double FindScale(PdfSize availableSize)
    {
        if (ChildNode.Measure(availableSize).IsComplete())
            return 1;

        double low = 0;
        double high = 1;
        for (int i = 0; i < 12; i++)
        {
            double middle = (low + high) / 2;
            if (ChildNode.Measure(Divide(availableSize, middle)).IsComplete())
                low = middle;
            else
                high = middle;
        }

        return low;
    }
}
