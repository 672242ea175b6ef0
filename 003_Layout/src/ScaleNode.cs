/*
 * Scales one child by ScaleX and ScaleY. Measure offers the child the space divided by the
 * absolute scales and multiplies its size back. Draw scales the canvas around the child and then
 * undoes it. A zero scale measures empty and draws nothing, which also keeps the inner-size
 * division from dividing by zero.
 */
using System;
using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Scales its content; a negative scale flips it.
/// </summary>
internal sealed class ScaleNode : LayoutComponentBase
{
    public ScaleNode(DocumentContext context)
        : base(context)
    {
    }

    public double ScaleX { get; set; } = 1;

    public double ScaleY { get; set; } = 1;

    public override LayoutResult Measure(PdfSize availableSize)
    {
        if (ScaleX == 0 || ScaleY == 0)
            return LayoutResult.Empty();

        LayoutResult result = ChildNode.Measure(GetInnerSize(availableSize));
        if (result.RequiresMoreSpace())
            return result;

        return result.WithSize(result.Width * Math.Abs(ScaleX), result.Height * Math.Abs(ScaleY));
    }

    public override void Draw(PdfSize availableSize)
    {
        if (ScaleX == 0 || ScaleY == 0)
            return;

        // A negative scale mirrors about the origin, so the origin first moves to the far edge.
        // For example, ScaleX -2 on width 100 gives inner width 50; the child's 0..50 becomes
        // -100..0, and the shift of 100 brings it back to 0..100.
        double x = ScaleX < 0 ? availableSize.Width : 0;
        double y = ScaleY < 0 ? availableSize.Height : 0;
        Canvas.Translate(x, y);
        Canvas.Scale(ScaleX, ScaleY);
        ChildNode.Draw(GetInnerSize(availableSize));
        Canvas.Scale(1 / ScaleX, 1 / ScaleY);
        Canvas.Translate(-x, -y);
    }

    private PdfSize GetInnerSize(PdfSize availableSize)
    {
        return new PdfSize(availableSize.Width / Math.Abs(ScaleX), availableSize.Height / Math.Abs(ScaleY));
    }
}
