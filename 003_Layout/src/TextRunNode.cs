using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Makes the area of its content a link to a named section.
/// </summary>
internal sealed class TextRunNode : LayoutComponentBase
{
    private readonly string sectionName;

    public TextRunNode(DocumentContext context, string sectionName)
        : base(context)
    {
        this.sectionName = sectionName;
    }

    public override void Draw(PdfSize availableSize)
    {
        LayoutResult result = ChildNode.Measure(availableSize);
        if (result.RequiresMoreSpace())
            return;

        Canvas.AddPendingLink(sectionName, (PdfSize)result);
        base.Draw(availableSize);
    }
}
