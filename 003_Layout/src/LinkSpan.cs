/*
 * A text piece that, when drawn, first registers a hyperlink over its whole Size, shifted by
 * Offset, and then draws its text; its style starts as document.Decorations.bry.
 */
using System;

internal class LinkSpan : TextRunSpan
{
    private readonly Uri _url;

    public LinkSpan(DocumentContext document, string str, Uri url)
        : base(document, str)
    {
        _url = url;
        base.Style = document.Decorations.bry;
    }

    public Uri Uri => _url;
    public override void Draw(RenderContext renderContext)
    {
        double dy = renderContext.Offset;
        renderContext.Canvas.Translate(0, dy);
        renderContext.Canvas.AddHyperlink(Uri, renderContext.Size);
        renderContext.Canvas.Translate(0, -dy);
        base.Draw(renderContext);
    }
}
