using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Draws an image over the whole space it is given; the content mode sets that space through the
/// nodes above it.
/// </summary>
internal sealed class ImageElement : LayoutComponentBase
{
    private readonly PdfImage image;

    public ImageElement(DocumentContext context, PdfImage image)
        : base(context)
    {
        this.image = image;
    }

    public override void Draw(PdfSize availableSize)
    {
        if (availableSize.Width > 0 && availableSize.Height > 0)
            Canvas.DrawImage(image, new PdfPoint(0, 0), availableSize);

        base.Draw(availableSize);
    }
}
