using BitMiracle.Quaralix.Pdf;

/// <summary>
/// A minimal box: its content is drawn in the size it measures, not in all the space given.
/// </summary>
internal sealed class SpacerNode : LayoutComponentBase
{
    public SpacerNode(DocumentContext context)
        : base(context)
    {
    }

    public override void Draw(PdfSize availableSize)
    {
        LayoutResult result = ChildNode.Measure(availableSize);
        if (result.RequiresMoreSpace())
            return;

        ChildNode.Draw((PdfSize)result);
    }
}
