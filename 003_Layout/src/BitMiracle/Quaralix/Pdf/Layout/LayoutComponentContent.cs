using System;
using System.Diagnostics.CodeAnalysis;

namespace BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// A content of a layout component.
/// </summary>
public sealed class LayoutComponentContent
{
    /// <summary>
    /// Both values are set once in the constructor and never change afterwards.
    /// </summary>
    private readonly LayoutElement _content;
    private readonly bool _hasMoreContent;

    /// <summary>
    /// Initializes a new instance of the <see cref="LayoutComponentContent"/> class.
    /// </summary>
    /// <param name="content">A content.</param>
    /// <param name="hasMoreContent">If <c>true</c> additional content will be requested.</param>
    public LayoutComponentContent(LayoutElement content, bool hasMoreContent)
    {
        // Content must not be null; the exception is thrown before the flag is stored.
        _content = content ?? throw new ArgumentNullException(nameof(content));
        // When this is true, the layout will ask the component for more content after this piece.
        _hasMoreContent = hasMoreContent;
    }

    /// <summary>
    /// Gets the content.
    /// </summary>
    public LayoutElement Content => _content;

    /// <summary>
    /// Gets a value indicating whether this component has more content to render.
    /// </summary>
    public bool HasMoreContent => _hasMoreContent;
}
