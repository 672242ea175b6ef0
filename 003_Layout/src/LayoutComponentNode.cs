/*
 * GetContent asks the component for content through a LayoutContext that carries the style,
 * direction and size in effect, and caches it by page and size. Measure and Draw both go through
 * it. A complete result is turned into a partial one while the component reports more content, so
 * paging goes on. Draw clears the cache, so a later page asks for new content.
 */
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// Content of a user component, asked for anew on every page. The content made while measuring is
/// reused for drawing in the same space on the same page.
/// </summary>
internal sealed class LayoutComponentNode : LayoutNode, FontElement, BorderElement
{
    private readonly DocumentContext document;
    private readonly ILayoutComponent component;
    /// <summary>
    /// The cache: the content plus the page and the size it was made for.
    /// </summary>
    private LayoutComponentContent lastContent;
    private int lastPage;
    private PdfSize lastSize;

    public LayoutComponentNode(DocumentContext document, ILayoutComponent component)
    {
        this.document = document;
        this.component = component;
    }

    public TextStyleModel Style { get; set; } = TextStyleModel.Default;

    public LayoutDirection Orientation { get; set; }

    public override void Prepare()
    {
        lastContent = null;
    }

    public override LayoutResult Measure(PdfSize availableSize)
    {
        LayoutComponentContent content = GetContent(availableSize);
        LayoutResult result = content.Content.LayoutCore.Measure(availableSize);
        // If the content fits but HasMoreContent is true, the result is Partial, and the layout
        // gives the component another page.
        if (result.IsComplete() && content.HasMoreContent)
            return LayoutResult.Partial(result.Width, result.Height);

        return result;
    }

    public override void Draw(PdfSize availableSize)
    {
        LayoutComponentContent content = GetContent(availableSize);
        // Cleared before drawing, so any later Measure asks the component again, even on the same
        // page at the same size.
        lastContent = null;
        content.Content.LayoutCore.Draw(availableSize);
    }

    private LayoutComponentContent GetContent(PdfSize availableSize)
    {
        // The sizes are compared exactly, so any difference in width or height makes new content.
        if (lastContent != null && lastPage == Anchors.CurrentPage &&
            lastSize.Width == availableSize.Width && lastSize.Height == availableSize.Height)
        {
            return lastContent;
        }

        LayoutContext context = new LayoutContext(document, Anchors, Canvas, Style, Orientation, availableSize);
        LayoutComponentContent content = component.GetContent(context);
        lastContent = content;
        lastPage = Anchors.CurrentPage;
        lastSize = availableSize;
        return content;
    }
}
