using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// Controls appearance of element's border and padding.
/// </summary>
public sealed class Border
{
    /// <summary>
    /// The settings object is shared with the element that created this wrapper, so every setter
    /// below changes that element's border directly.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly BorderSettings _appearance;

    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal Border(BorderSettings appearance)
    {
        // The settings are stored by reference, not copied, so later calls on this Border reach
        // the owning element.
        _appearance = appearance;
    }

    /// <summary>
    /// Specifies border's color.
    /// </summary>
    /// <param name="color">The color.</param>
    /// <param name="opacity">The opacity in percents.</param>
    /// <returns>This <see cref="Border"/> object.</returns>
    public Border Color(PdfColor color, int opacity = 100)
    {
        // A null color is rejected before anything is assigned, so a failed call leaves the
        // previous color and opacity unchanged.
        _appearance.BorderColor = color ?? throw new ArgumentNullException(nameof(color));
        // Opacity is stored as given, in percent, with no range check here; the default of 100
        // means fully opaque.
        _appearance.BorderColorOpacity = opacity;
        return this;
    }

    /// <summary>
    /// Specifies border thickness.
    /// </summary>
    /// <param name="thickness">The border thickness in points.</param>
    /// <returns>This <see cref="Border"/> object.</returns>
    public Border Thickness(double thickness)
    {
        // This sets all four sides at once, so a Left, Right, Top or Bottom call made earlier is
        // overwritten; call the side setters afterwards to override one side.
        SpacingExtensions.SetAllSides(_appearance, thickness);
        return this;
    }

    /// <summary>
    /// The border width for left side in points.
    /// </summary>
    /// <param name="thickness">The thickness.</param>
    /// <returns>This <see cref="Border"/> object.</returns>
    public Border Left(double thickness)
    {
        // Only the left side changes; a later Thickness call overwrites it.
        _appearance.Left = thickness;
        return this;
    }

    /// <summary>
    /// The border width for right side in points.
    /// </summary>
    /// <param name="thickness">The thickness.</param>
    /// <returns>This <see cref="Border"/> object.</returns>
    public Border Right(double thickness)
    {
        _appearance.Right = thickness;
        return this;
    }

    /// <summary>
    /// The border width for top side in points.
    /// </summary>
    /// <param name="thickness">The thickness.</param>
    /// <returns>This <see cref="Border"/> object.</returns>
    public Border Top(double thickness)
    {
        _appearance.Top = thickness;
        return this;
    }

    /// <summary>
    /// The border width for bottom side in points.
    /// </summary>
    /// <param name="thickness">The thickness.</param>
    /// <returns>This <see cref="Border"/> object.</returns>
    public Border Bottom(double thickness)
    {
        _appearance.Bottom = thickness;
        return this;
    }
}
