using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Debug wrapper: measures its child and records the result in the trace.
/// </summary>
internal sealed class LayerRenderer : LayoutComponentBase
{
    private readonly Watermark watermark;

    public LayerRenderer(DocumentContext context, Watermark watermark, LayoutNode child)
        : base(context)
    {
        this.watermark = watermark;
        ChildNode = child;
    }

    public override LayoutResult Measure(PdfSize availableSize)
    {
        LayoutResult result = base.Measure(availableSize);
        watermark.Record(ChildNode, availableSize, result);
        return result;
    }
}
