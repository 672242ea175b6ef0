using BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// A node that holds one child and can be filled through the public <see cref="LayoutContainer"/>.
/// </summary>
internal interface ILayoutContainer
{
    LayoutNode Child { get; set; }

    LayoutContainer Container { get; }

    DocumentContext Context { get; }
}
