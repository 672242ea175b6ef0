/*
 * Gives the child a box of fixed width-to-height ratio. Measure and Draw both get that box from
 * GetTargetSize, so the child is drawn in the box it was measured in. Measure reports the box
 * size, not the child's own size.
 */
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// Gives its content a box with the set ratio of width to height, fitted to the available width,
/// height or both.
/// </summary>
internal sealed class AspectRatioNode : LayoutComponentBase
{
    private readonly double ratio;
    private readonly AspectRatioMode mode;

    public AspectRatioNode(DocumentContext context, double ratio, AspectRatioMode mode)
        : base(context)
    {
        this.ratio = ratio;
        this.mode = mode;
    }

    public override LayoutResult Measure(PdfSize availableSize)
    {
        PdfSize size = GetTargetSize(availableSize);
        // Epsilon absorbs rounding, so only a box clearly larger than the space asks for more
        // space.
        if (size.Width > availableSize.Width + LayoutOptions.Epsilon || size.Height > availableSize.Height + LayoutOptions.Epsilon)
            return LayoutResult.MoreSpace();

        LayoutResult result = ChildNode.Measure(size);
        if (result.RequiresMoreSpace())
            return result;

        return result.WithSize(size.Width, size.Height);
    }

    public override void Draw(PdfSize availableSize)
    {
        ChildNode.Draw(GetTargetSize(availableSize));
    }

    private PdfSize GetTargetSize(PdfSize availableSize)
    {
        // FitArea keeps the full width only if the resulting height still fits. With ratio 2 in
        // 300x100, the height would be 150, so the box becomes 200x100; any mode other than
        // FitWidth or FitArea fits the height.
        bool fitWidth = mode == AspectRatioMode.FitWidth ||
            (mode == AspectRatioMode.FitArea && availableSize.Width / ratio <= availableSize.Height);
        if (fitWidth)
            return new PdfSize(availableSize.Width, availableSize.Width / ratio);

        return new PdfSize(availableSize.Height * ratio, availableSize.Height);
    }
}
