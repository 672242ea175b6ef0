using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Fills the space of its content with a colour before drawing the content.
/// </summary>
internal sealed class ColorNode : LayoutComponentBase
{
    private readonly PdfColor color;
    private readonly int opacity;

    public ColorNode(DocumentContext context, PdfColor color, int opacity)
        : base(context)
    {
        this.color = color;
        this.opacity = opacity;
    }

    public override void Draw(PdfSize availableSize)
    {
        Canvas.FillRectangle(new PdfRectangle(0, 0, availableSize.Width, availableSize.Height), color, opacity);
        base.Draw(availableSize);
    }
}
