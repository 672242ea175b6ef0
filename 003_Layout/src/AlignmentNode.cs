/*
 * Measures its single child and, if the child fits, draws it at its measured size shifted to the
 * requested side or center. The offset is applied with a canvas translation that is undone after
 * drawing.
 */
using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Places its content at a side or the center of the space it is given.
/// </summary>
internal sealed class AlignmentNode : LayoutComponentBase, BorderElement
{
    public AlignmentNode(DocumentContext context)
        : base(context)
    {
    }

    public PdfTextAlign? HorizontalAlignment { get; set; }

    public PdfVerticalAlign? VerticalAlignment { get; set; }

    public LayoutDirection Orientation { get; set; }

    public override void Draw(PdfSize availableSize)
    {
        LayoutResult result = ChildNode.Measure(availableSize);
        // A child that needs more space than is available is not drawn at all.
        if (result.RequiresMoreSpace())
            return;

        double x = 0;
        double y = 0;
        // With no horizontal alignment set, right-to-left content goes to the right and other
        // content to the left.
        PdfTextAlign horizontal = HorizontalAlignment ?? (Orientation == LayoutDirection.RightToLeft ? PdfTextAlign.Right : PdfTextAlign.Left);
        if (horizontal == PdfTextAlign.Center)
            x = (availableSize.Width - result.Width) / 2;
        else if (horizontal == PdfTextAlign.Right)
            x = availableSize.Width - result.Width;

        // A null vertical alignment, like Top, leaves y at 0.
        if (VerticalAlignment == PdfVerticalAlign.Center)
            y = (availableSize.Height - result.Height) / 2;
        else if (VerticalAlignment == PdfVerticalAlign.Bottom)
            y = availableSize.Height - result.Height;

        Canvas.Translate(x, y);
        ChildNode.Draw((PdfSize)result);
        Canvas.Translate(-x, -y);
    }
}
