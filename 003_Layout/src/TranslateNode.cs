using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Moves its content by an offset; the space it takes does not change.
/// </summary>
internal sealed class TranslateNode : LayoutComponentBase
{
    public TranslateNode(DocumentContext context)
        : base(context)
    {
    }

    public double OffsetX { get; set; }

    public double OffsetY { get; set; }

    public override void Draw(PdfSize availableSize)
    {
        Canvas.Translate(OffsetX, OffsetY);
        base.Draw(availableSize);
        Canvas.Translate(-OffsetX, -OffsetY);
    }
}
