using BitMiracle.Quaralix.Pdf;

/// <summary>
/// A named section: marks the pages its content is on, and where the content starts is the target
/// of links to the section.
/// </summary>
internal sealed class TextNode : LayoutComponentBase
{
    private readonly string name;
    private bool isPlaced;

    public TextNode(DocumentContext context, string name)
        : base(context)
    {
        this.name = name;
    }

    public override void Prepare()
    {
        isPlaced = false;
    }

    public override void Draw(PdfSize availableSize)
    {
        if (!isPlaced)
        {
            Canvas.AddNamedDestination(name);
            isPlaced = true;
        }

        Anchors.Mark(name);
        base.Draw(availableSize);
    }
}
