using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// A page number in text, whose style and format can be set.
/// </summary>
public sealed class TextPageNumber
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly PageNumberElement _element;

    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal TextPageNumber(PageNumberElement element)
    {
        _element = element;
    }

    /// <summary>
    /// Applies a style to the number; values the style leaves unset keep their current values.
    /// </summary>
    /// <param name="style">The style.</param>
    /// <returns>This page number.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="style"/> is <c>null</c>.</exception>
    public TextPageNumber Style(TextStyle style)
    {
        Guard.NotNull(style, nameof(style));
        _element.ApplyStyle(style.State);
        return this;
    }

    /// <summary>
    /// Sets how the number is turned into text. By default it is written in the current culture,
    /// and an unknown number gives empty text.
    /// </summary>
    /// <param name="formatter">The formatter.</param>
    /// <returns>This page number.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="formatter"/> is <c>null</c>.</exception>
    public TextPageNumber Format(PageNumberFormatter formatter)
    {
        Guard.NotNull(formatter, nameof(formatter));
        _element.SetFormatter(formatter);
        return this;
    }
}
