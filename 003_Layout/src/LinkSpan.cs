using System;

/// <summary>
/// Text piece that also places a link over its drawn area.
/// </summary>
internal class LinkSpan : TextRunSpan
{
    private readonly Uri _url;

    public LinkSpan(DocumentContext document, string str, Uri url)
        : base(document, str)
    {
        _url = url;
        // Starts from the typography's link style; a later Style assignment replaces it.
        base.Style = document.bqt.bry;
    }

    public Uri Uri => _url;
    public override void Draw(RenderContext renderContext)
    {
        double dy = renderContext.Offset;
        renderContext.Canvas.__n9c9f2ae96c0bbc0f4f78bd46(0, dy);
        // The link area covers the whole piece size at the shifted origin.
        renderContext.Canvas.__nbc4142b606ddbf000b649052(Uri, renderContext.Size);
        renderContext.Canvas.__n9c9f2ae96c0bbc0f4f78bd46(0, -dy);
        base.Draw(renderContext);
    }
}
