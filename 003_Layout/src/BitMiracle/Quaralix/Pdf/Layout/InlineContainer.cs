using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// Container of elements that could be inlined in another container.
/// </summary>
/// <seealso cref="LayoutContainer.Inlined"/>
public sealed class InlineContainer
{
    /// <summary>
    /// The document is kept so that items created here can register their content on it.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly DocumentContext _document;
    /// <summary>
    /// Each inline container owns its own settings, which the layout reads through InlineSettings.
    /// </summary>
    private readonly InlineSettings _element = new();

    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal InlineContainer(DocumentContext document)
    {
        _document = document;
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal InlineSettings InlineSettings => _element;

    /// <summary>
    /// Space around items inline.
    /// </summary>
    /// <param name="value">The spacing in points.</param>
    /// <returns>This <see cref="InlineContainer"/> object.</returns>
    public InlineContainer Spacing(double value)
    {
        // Vertical spacing is set first, then horizontal; both get the same value, so Spacing(4)
        // gives 4 points each way.
        return VerticalSpacing(value).HorizontalSpacing(value);
    }

    /// <summary>
    /// Horizontal space around items.
    /// </summary>
    /// <param name="value">The spacing in points.</param>
    /// <returns>This <see cref="InlineContainer"/> object.</returns>
    public InlineContainer HorizontalSpacing(double value)
    {
        // The last call wins; Spacing also writes this value.
        InlineSettings.ExtraHorizontalSpacing = value;
        return this;
    }

    /// <summary>
    /// Vertical space around items.
    /// </summary>
    /// <param name="value">The spacing in points.</param>
    /// <returns>This <see cref="InlineContainer"/> object.</returns>
    public InlineContainer VerticalSpacing(double value)
    {
        InlineSettings.ExtraVerticalSpacing = value;
        return this;
    }

    /// <summary>
    /// Aligns items to the top.
    /// </summary>
    /// <returns>This <see cref="InlineContainer"/> object.</returns>
    public InlineContainer AlignTop()
    {
        // Vertical and horizontal alignment are stored separately, so setting one never resets the
        // other.
        return AlignVertically(PdfVerticalAlign.Top);
    }

    /// <summary>
    /// Aligns items to the middle.
    /// </summary>
    /// <returns>This <see cref="InlineContainer"/> object.</returns>
    public InlineContainer AlignMiddle()
    {
        return AlignVertically(PdfVerticalAlign.Center);
    }

    /// <summary>
    /// Aligns items to the bottom.
    /// </summary>
    /// <returns>This <see cref="InlineContainer"/> object.</returns>
    public InlineContainer AlignBottom()
    {
        return AlignVertically(PdfVerticalAlign.Bottom);
    }

    /// <summary>
    /// Aligns items to the left.
    /// </summary>
    /// <returns>This <see cref="InlineContainer"/> object.</returns>
    public InlineContainer AlignLeft()
    {
        // The horizontal setting is nullable, but every public method here passes a concrete
        // value.
        return AlignHorizontally(HorizontalAlign.Left);
    }

    /// <summary>
    /// Aligns items to the center.
    /// </summary>
    /// <returns>This <see cref="InlineContainer"/> object.</returns>
    public InlineContainer AlignCenter()
    {
        return AlignHorizontally(HorizontalAlign.Center);
    }

    /// <summary>
    /// Aligns items to the right.
    /// </summary>
    /// <returns>This <see cref="InlineContainer"/> object.</returns>
    public InlineContainer AlignRight()
    {
        return AlignHorizontally(HorizontalAlign.Right);
    }

    /// <summary>
    /// Justifies items horizontally.
    /// </summary>
    /// <returns>This <see cref="InlineContainer"/> object.</returns>
    public InlineContainer AlignJustify()
    {
        return AlignHorizontally(HorizontalAlign.Justify);
    }

    /// <summary>
    /// Distributes items horizontally with space around them.
    /// </summary>
    /// <returns>This <see cref="InlineContainer"/> object.</returns>
    public InlineContainer AlignSpaceAround()
    {
        return AlignHorizontally(HorizontalAlign.SpaceAround);
    }

    /// <summary>
    /// Creates item element.
    /// </summary>
    /// <returns>The container that represents an item.</returns>
    public LayoutContainer Item()
    {
        // Each item is created with the document and added to the list at once, so items render in
        // the order Item is called.
        var el = new InlineItem(_document);
        InlineSettings.Items.Add(el);
        // The item is reached through its ILayoutContainer interface to get its container, so the
        // caller fills in the item's content.
        return ((ILayoutContainer)el).Container;
    }

    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:Element should begin with upper-case letter", Justification = "Reviewed.")]
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Reviewed.")]
    private InlineContainer AlignHorizontally(HorizontalAlign? mode)
    {
        // This overwrites any earlier horizontal choice; the last call wins.
        InlineSettings.Horizontal = mode;
        return this;
    }

    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:Element should begin with upper-case letter", Justification = "Reviewed.")]
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Reviewed.")]
    private InlineContainer AlignVertically(PdfVerticalAlign mode)
    {
        InlineSettings.Vertical = mode;
        return this;
    }
}
