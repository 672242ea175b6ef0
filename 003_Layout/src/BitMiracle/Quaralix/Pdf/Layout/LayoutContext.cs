using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// Provides information about rendering process.
/// </summary>
public class LayoutContext
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly DocumentContext _document;
    /// <summary>
    /// The page number is captured once in the constructor, so it does not change while this
    /// context is in use.
    /// </summary>
    private readonly int _pageNumber;
    private readonly PdfSize _availableSize;
    private readonly AnchorRegistry _feedback;
    private readonly LayoutStyle _layoutSignal;
    private readonly TextStyleModel _textStyle;
    private readonly LayoutDirection _drawingHelper;

    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal LayoutContext(
        DocumentContext document,
        AnchorRegistry feedback,
        LayoutStyle layoutSignal,
        TextStyleModel textStyle,
        LayoutDirection drawingHelper,
        PdfSize availableSize)
    {
        _document = document;
        _feedback = feedback;
        _layoutSignal = layoutSignal;
        _textStyle = textStyle;
        _drawingHelper = drawingHelper;
        // The current page is read from the anchor registry when the context is created.
        _pageNumber = LayoutState.CurrentPage;
        _availableSize = availableSize;
    }

    /// <summary>
    /// Gets the document.
    /// </summary>
    /// <value>The document.</value>
    public Document Document => _document.Document;

    /// <summary>
    /// Gets a value indicating whether the layout completed all its logic.
    /// </summary>
    /// <value>
    /// <c>true</c> if the total page count is known; otherwise, <c>false</c>.
    /// </value>
    public bool LayoutCompleted => LayoutState.HasTotalPages;

    /// <summary>
    /// Gets the page number starting at 1.
    /// </summary>
    public int PageNumber => _pageNumber;

    /// <summary>
    /// Gets the page count.
    /// </summary>
    /// <remarks>
    /// Returns <c>null</c> while the page count is unknown.
    /// </remarks>
    public int? PageCount => LayoutState.TotalPages;

    /// <summary>
    /// Gets the size that is available for the element.
    /// </summary>
    public PdfSize AvailableSize => _availableSize;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal AnchorRegistry LayoutState => _feedback;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal LayoutStyle RenderState => _layoutSignal;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal TextStyleModel DefaultTextStyle => _textStyle;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal LayoutDirection DrawContext => _drawingHelper;

    /// <summary>
    /// Creates an element conforming to the layout settings of its parent.
    /// </summary>
    /// <param name="content">The content.</param>
    /// <returns>A layout element.</returns>
    public LayoutElement CreateElement(Action<LayoutContainer> content)
    {
        Guard.NotNull(content, nameof(content));
        var el = new ElementCore(_document);
        // The content is built before the parent settings are inherited, so the inherited text
        // style, drawing context and layout state apply to everything the handler added.
        content(((ILayoutContainer)el).Container);

        // The parent's text style is inherited so the new element matches the surrounding text.
        ElementBuilder.ApplyStyle(el, DefaultTextStyle);

        ElementBuilder.ApplyOrientation(el, DrawContext);

        // Sharing the layout state lets the new element answer page-number and section queries.
        ElementBuilder.AttachPass(el, LayoutState, RenderState);

        return el.LayoutElement;
    }

    /// <summary>
    /// Gets the start page number for the specified section.
    /// </summary>
    /// <param name="sectionName">Name of the section created via <see cref="LayoutContainer.Section"/> method.</param>
    /// <returns>
    /// The page number starting at 1 or <c>null</c> if a section is unknown or container isn't aligned to a page yet.
    /// </returns>
    public int? GetSectionPageNumber(string sectionName)
    {
        Guard.NotNull(sectionName, nameof(sectionName));
        // This returns null when the section is unknown or has not been placed on a page yet.
        return LayoutState.GetPagesBefore(sectionName);
    }

    /// <summary>
    /// Gets a page count where specified section starts.
    /// </summary>
    /// <param name="sectionName">Name of the section created via <see cref="LayoutContainer.Section"/> method.</param>
    /// <returns>The page count or <c>null</c> if a section is unknown or a container isn't aligned to a page yet.</returns>
    public int? GetSectionPageCount(string sectionName)
    {
        Guard.NotNull(sectionName, nameof(sectionName));
        // This also returns null until the section has been placed on a page.
        return LayoutState.GetPageCount(sectionName);
    }
}
