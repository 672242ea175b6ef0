using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// Describes the pages made from one layout: their size and margins, and the background, header,
/// content and footer. The content goes on over as many pages as it needs; the background, header
/// and footer repeat on each of them.
/// </summary>
/// <seealso cref="Document.Pages(System.Action{PageLayout})"/>
public sealed class PageLayout
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly PageItem _page;

    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal PageLayout(DocumentContext document)
    {
        _page = new PageItem(document);
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal PageItem Page => _page;

    /// <summary>
    /// Sets the page size. The default is A4.
    /// </summary>
    /// <param name="width">The width in points.</param>
    /// <param name="height">The height in points.</param>
    /// <returns>This page layout.</returns>
    public PageLayout Size(double width, double height)
    {
        _page.Size = new PdfSize(width, height);
        return this;
    }

    /// <summary>
    /// Sets all four page margins.
    /// </summary>
    /// <param name="value">The margin in points.</param>
    /// <returns>This page layout.</returns>
    public PageLayout Margin(double value)
    {
        return MarginHorizontal(value).MarginVertical(value);
    }

    /// <summary>
    /// Sets the left and right page margins.
    /// </summary>
    /// <param name="value">The margin in points.</param>
    /// <returns>This page layout.</returns>
    public PageLayout MarginHorizontal(double value)
    {
        return MarginLeft(value).MarginRight(value);
    }

    /// <summary>
    /// Sets the top and bottom page margins.
    /// </summary>
    /// <param name="value">The margin in points.</param>
    /// <returns>This page layout.</returns>
    public PageLayout MarginVertical(double value)
    {
        return MarginTop(value).MarginBottom(value);
    }

    /// <summary>
    /// Sets the left page margin.
    /// </summary>
    /// <param name="value">The margin in points.</param>
    /// <returns>This page layout.</returns>
    public PageLayout MarginLeft(double value)
    {
        _page.MarginLeft = value;
        return this;
    }

    /// <summary>
    /// Sets the top page margin.
    /// </summary>
    /// <param name="value">The margin in points.</param>
    /// <returns>This page layout.</returns>
    public PageLayout MarginTop(double value)
    {
        _page.MarginTop = value;
        return this;
    }

    /// <summary>
    /// Sets the right page margin.
    /// </summary>
    /// <param name="value">The margin in points.</param>
    /// <returns>This page layout.</returns>
    public PageLayout MarginRight(double value)
    {
        _page.MarginRight = value;
        return this;
    }

    /// <summary>
    /// Sets the bottom page margin.
    /// </summary>
    /// <param name="value">The margin in points.</param>
    /// <returns>This page layout.</returns>
    public PageLayout MarginBottom(double value)
    {
        _page.MarginBottom = value;
        return this;
    }

    /// <summary>
    /// Gets the container for the page background, drawn under everything else over the whole
    /// page, margins included.
    /// </summary>
    /// <returns>The container for the background content.</returns>
    public LayoutContainer Background()
    {
        return ((ILayoutContainer)_page.Background).Container;
    }

    /// <summary>
    /// Gets the container for the header at the top of each page.
    /// </summary>
    /// <returns>The container for the header content.</returns>
    public LayoutContainer Header()
    {
        return ((ILayoutContainer)_page.Header).Container;
    }

    /// <summary>
    /// Gets the container for the page content between the header and the footer.
    /// </summary>
    /// <returns>The container for the content.</returns>
    public LayoutContainer Content()
    {
        return ((ILayoutContainer)_page.Content).Container;
    }

    /// <summary>
    /// Gets the container for the footer at the bottom of each page.
    /// </summary>
    /// <returns>The container for the footer content.</returns>
    public LayoutContainer Footer()
    {
        return ((ILayoutContainer)_page.Footer).Container;
    }
}
