using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// A piece of text whose style can be set.
/// </summary>
public class TextSpan
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ElementBase<TextSpan> _element;

    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal TextSpan(ElementBase<TextSpan> element)
    {
        _element = element;
    }

    /// <summary>
    /// Applies a style to the text; values the style leaves unset keep their current values.
    /// </summary>
    /// <param name="style">The style.</param>
    /// <returns>This text span.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="style"/> is <c>null</c>.</exception>
    public TextSpan Style(TextStyle style)
    {
        Guard.NotNull(style, nameof(style));
        _element.ApplyStyle(style.State);
        return this;
    }

    /// <summary>
    /// Applies a style made from the document typography.
    /// </summary>
    /// <param name="provider">The function that makes the style from the typography.</param>
    /// <returns>This text span.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="provider"/> is <c>null</c>.</exception>
    public TextSpan Style(Func<Typography, TextStyle> provider)
    {
        Guard.NotNull(provider, nameof(provider));
        _element.ApplyStyleFrom(t => provider(t.RawTypography).State);
        return this;
    }
}
