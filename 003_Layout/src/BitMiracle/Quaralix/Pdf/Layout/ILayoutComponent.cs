namespace BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// A component that creates its content while the layout runs, for the page and space at hand.
/// </summary>
/// <seealso cref="LayoutContainer.Component(ILayoutComponent)"/>
public interface ILayoutComponent
{
    /// <summary>
    /// Creates the content for the current page.
    /// </summary>
    /// <param name="context">The page number, page count, available size and a way to create elements.</param>
    /// <returns>The content, and whether more content follows on the next pages.</returns>
    LayoutComponentContent GetContent(LayoutContext context);
}
