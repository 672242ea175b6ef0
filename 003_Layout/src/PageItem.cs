using BitMiracle.Quaralix.Pdf;

/// <summary>
/// One page layout of the document: its size and margins, and the background, header, content and
/// footer that fill it. The content goes on over as many pages as it needs.
/// </summary>
internal sealed class PageItem : ComponentDefinition
{
    private readonly DocumentContext context;

    public PageItem(DocumentContext context)
    {
        this.context = context;
        Background = new ContainerNode(context);
        Header = new ContainerNode(context);
        Content = new ContainerNode(context);
        Footer = new ContainerNode(context);
    }

    /// <summary>
    /// A4 unless set.
    /// </summary>
    public PdfSize Size { get; set; } = new PdfSize(595, 842);

    public double MarginLeft { get; set; }

    public double MarginTop { get; set; }

    public double MarginRight { get; set; }

    public double MarginBottom { get; set; }

    public ContainerNode Background { get; }

    public ContainerNode Header { get; }

    public ContainerNode Content { get; }

    public ContainerNode Footer { get; }

    public override void Compose(ILayoutContainer container)
    {
        LayerSet layers = new LayerSet(context);
        layers.CreateLayer().AttachChild(Background);
        layers.CreatePrimaryLayer()
            .AttachChild(new PaddingNode(context)
            {
                Left = MarginLeft,
                Top = MarginTop,
                Right = MarginRight,
                Bottom = MarginBottom,
            })
            .Configure(column =>
            {
                column.Header().AttachChild(Header);
                column.Content().WithFlagOne().AttachChild(Content);
                column.Footer().AttachChild(Footer);
            });

        // The page takes exactly its size, whatever space it is offered.
        container.SetLeadingMargins(Size.Width).SetTrailingMargins(Size.Height).AttachChild(layers);
    }
}
