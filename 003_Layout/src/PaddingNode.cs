/*
 * Adds fixed space on each side of its content. The content is measured and drawn in the available
 * size minus the padding, and the measured size grows by the padding. Drawing moves the origin to
 * the inner top left corner and moves it back afterwards.
 */
using System;
using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Empty space around its content.
/// </summary>
internal sealed class PaddingNode : LayoutComponentBase
{
    public PaddingNode(DocumentContext context)
        : base(context)
    {
    }

    public double Left { get; set; }

    public double Top { get; set; }

    public double Right { get; set; }

    public double Bottom { get; set; }

    public override LayoutResult Measure(PdfSize availableSize)
    {
        PdfSize inner = GetInnerSize(availableSize);
        // A negative inner size means the padding alone overflows. Within Epsilon the size is
        // clamped to zero: width 10 with Left 6 and Right 4.0005 still measures.
        if (inner.Width < -LayoutOptions.Epsilon || inner.Height < -LayoutOptions.Epsilon)
            return LayoutResult.MoreSpace();

        LayoutResult result = ChildNode.Measure(new PdfSize(Math.Max(0, inner.Width), Math.Max(0, inner.Height)));
        if (result.RequiresMoreSpace())
            return result;

        return result.WithSize(result.Width + Left + Right, result.Height + Top + Bottom);
    }

    public override void Draw(PdfSize availableSize)
    {
        PdfSize inner = GetInnerSize(availableSize);
        Canvas.Translate(Left, Top);
        ChildNode.Draw(new PdfSize(Math.Max(0, inner.Width), Math.Max(0, inner.Height)));
        Canvas.Translate(-Left, -Top);
    }

    private PdfSize GetInnerSize(PdfSize availableSize)
    {
        return new PdfSize(availableSize.Width - Left - Right, availableSize.Height - Top - Bottom);
    }
}
