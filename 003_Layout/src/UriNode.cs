using System;
using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Makes the area of its content a link to a URI.
/// </summary>
internal sealed class UriNode : LayoutComponentBase
{
    private readonly Uri uri;

    public UriNode(DocumentContext context, Uri uri)
        : base(context)
    {
        this.uri = uri;
    }

    public override void Draw(PdfSize availableSize)
    {
        LayoutResult result = ChildNode.Measure(availableSize);
        if (result.RequiresMoreSpace())
            return;

        Canvas.AddHyperlink(uri, (PdfSize)result);
        base.Draw(availableSize);
    }
}
