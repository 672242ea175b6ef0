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
    /// Adds an item with a constant width.
    /// </summary>
    /// <param name="width">The width in points.</param>
    /// <returns>The container for the item content.</returns>
    public LayoutContainer ConstantItem(double width)
    {
        return _element.AddItem(RowItemKind.Constant, width).Container;
    }

    /// <summary>
    /// Adds an item that takes a share of the width left by the constant and auto items.
    /// </summary>
    /// <param name="size">The share; items get the width left in proportion to their shares.</param>
    /// <returns>The container for the item content.</returns>
    public LayoutContainer RelativeItem(double size = 1)
    {
        return _element.AddItem(RowItemKind.Relative, size).Container;
    }

    /// <summary>
    /// Adds an item as wide as its content.
    /// </summary>
    /// <returns>The container for the item content.</returns>
    public LayoutContainer AutoItem()
    {
        return _element.AddItem(RowItemKind.Auto, 0).Container;
    }
}
