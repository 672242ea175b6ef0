using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// A single page column.
/// </summary>
public sealed class Column
{
    /// <summary>
    /// The settings object belongs to the column element; this class only forwards calls to it.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ColumnSettings _element;

    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal Column(ColumnSettings element)
    {
        _element = element;
    }

    /// <summary>
    /// Creates header element.
    /// </summary>
    /// <returns>The container that represents a header.</returns>
    public LayoutContainer Header()
    {
        // Each call asks the settings for a header and returns its container, so the content goes
        // wherever the settings place headers.
        return _element.Header().Container;
    }

    /// <summary>
    /// Creates footer element.
    /// </summary>
    /// <returns>The container that represents a footer.</returns>
    public LayoutContainer Footer()
    {
        // Each call asks the settings for a footer and returns its container.
        return _element.Footer().Container;
    }

    /// <summary>
    /// Vertical space between elements inside this <see cref="Column"/>.
    /// </summary>
    /// <param name="value">The vertical spacing in points.</param>
    public void Spacing(double value)
    {
        // Unlike the other members, this returns nothing, so it cannot be chained.
        _element.VerticalSpacing = value;
    }

    /// <summary>
    /// Creates column element.
    /// </summary>
    /// <returns>The container that represents a column item.</returns>
    public LayoutContainer Item()
    {
        // Each call creates a new content item, so items appear in the order this method is
        // called.
        return _element.Content().Container;
    }
}
