/*
 * Clamps its content to optional size bounds. The content is measured and drawn in the available
 * size cut down to the maxima. Its measured size is then lowered to the maxima and raised to the
 * minima, and the content's result kind is kept.
 */
using System;
using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Size limits of its content: Left and Top are the minimum and maximum width, Right and Bottom the
/// minimum and maximum height.
/// </summary>
internal sealed class MarginNode : LayoutComponentBase
{
    public MarginNode(DocumentContext context)
        : base(context)
    {
    }

    public double? Left { get; set; }

    public double? Top { get; set; }

    public double? Right { get; set; }

    public double? Bottom { get; set; }

    public override LayoutResult Measure(PdfSize availableSize)
    {
        // A minimum larger than the available space cannot be met, so the content is not measured
        // at all.
        if ((Left ?? 0) > availableSize.Width + LayoutOptions.Epsilon)
            return LayoutResult.MoreSpace();

        if ((Right ?? 0) > availableSize.Height + LayoutOptions.Epsilon)
            return LayoutResult.MoreSpace();

        LayoutResult result = ChildNode.Measure(GetLimitedSize(availableSize));
        if (result.RequiresMoreSpace())
            return result;

        // Example: Left 100 and Top 200 turn content width 50 into 100 and content width 250 into
        // 200. When the minimum exceeds the maximum, the minimum wins.
        double width = Math.Max(Left ?? 0, Math.Min(Top ?? double.MaxValue, result.Width));
        double height = Math.Max(Right ?? 0, Math.Min(Bottom ?? double.MaxValue, result.Height));
        return result.WithSize(width, height);
    }

    public override void Draw(PdfSize availableSize)
    {
        ChildNode.Draw(GetLimitedSize(availableSize));
    }

    private PdfSize GetLimitedSize(PdfSize availableSize)
    {
        return new PdfSize(Math.Min(Top ?? double.MaxValue, availableSize.Width), Math.Min(Bottom ?? double.MaxValue, availableSize.Height));
    }
}
