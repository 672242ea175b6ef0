using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Holds the content of an image element; the content is measured with no space of its own, so
/// the image size comes from the nodes above.
/// </summary>
internal sealed class ImageScaler : LayoutComponentBase
{
    public ImageScaler(DocumentContext context, LayoutNode child)
        : base(context)
    {
        ChildNode = child;
    }

    public override LayoutResult Measure(PdfSize availableSize)
    {
        LayoutResult result = base.Measure(availableSize);
        if (result.RequiresMoreSpace())
            return result;

        return result.WithSize(0, 0);
    }
}
