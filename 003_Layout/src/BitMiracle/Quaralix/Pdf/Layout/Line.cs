using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// A line.
/// </summary>
public sealed class Line
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly LineSettings _element;

    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal Line(LineSettings element)
    {
        _element = element;
    }

    /// <summary>
    /// Sets line color.
    /// </summary>
    /// <param name="color">The color.</param>
    /// <param name="opacity">The opacity in percents.</param>
    /// <returns>This <see cref="Line"/> object.</returns>
    public Line Color(PdfColor color, int opacity = 100)
    {
        // A null color is rejected before anything is assigned, so the line's previous color and
        // opacity stay as they were.
        _element.LineColor = color ?? throw new ArgumentNullException(nameof(color));
        _element.LineColorOpacity = opacity;
        return this;
    }

    /// <summary>
    /// Sets dash pattern.
    /// </summary>
    /// <param name="pattern">The dash pattern.</param>
    /// <returns>This <see cref="Line"/> object.</returns>
    /// <seealso cref="PdfDashPattern"/>
    public Line DashPattern(PdfDashPattern pattern)
    {
        // The pattern must not be null; the dash pattern is kept as the same object that was
        // passed in, not copied.
        _element.DashPattern = pattern ?? throw new ArgumentNullException(nameof(pattern));
        return this;
    }
}
