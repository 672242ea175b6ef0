using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// Places items side by side.
/// </summary>
/// <seealso cref="LayoutContainer.Row(System.Action{Row})"/>
public sealed class Row
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly RowSettings _element;

    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal Row(RowSettings element)
    {
        _element = element;
    }

    /// <summary>
    /// Sets the horizontal space between items.
    /// </summary>
    /// <param name="value">The space in points.</param>
    public void Spacing(double value)
    {
        _element.Spacing = value;
    }

    /// <summary>
    /// Adds an item that takes a share of the row width.
    /// </summary>
    /// <param name="size">The share; items get the width in proportion to their shares.</param>
    /// <returns>The container for the item content.</returns>
    public LayoutContainer RelativeItem(double size = 1)
    {
        return _element.AddItem(size).Container;
    }
}
