using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// Builds text from pieces: spans, lines, page numbers, links and inline elements. Each line break
/// in the text starts a new paragraph.
/// </summary>
/// <seealso cref="LayoutContainer.Text(Action{TextContainer})"/>
public sealed class TextContainer
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TextLayoutBuilder _builder;

    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal TextContainer(TextLayoutBuilder builder)
    {
        _builder = builder;
    }

    /// <summary>
    /// Sets the style of all text in this container.
    /// </summary>
    /// <param name="style">The style.</param>
    /// <exception cref="ArgumentNullException"><paramref name="style"/> is <c>null</c>.</exception>
    public void DefaultTextStyle(TextStyle style)
    {
        Guard.NotNull(style, nameof(style));
        _builder.ApplyStyle(style.State);
    }

    /// <summary>
    /// Sets the style of all text in this container from the document typography.
    /// </summary>
    /// <param name="provider">The function that makes the style from the typography.</param>
    /// <exception cref="ArgumentNullException"><paramref name="provider"/> is <c>null</c>.</exception>
    public void DefaultTextStyle(Func<Typography, TextStyle> provider)
    {
        Guard.NotNull(provider, nameof(provider));
        _builder.ApplyStyleFrom(t => provider(t.RawTypography).State);
    }

    /// <summary>
    /// Aligns the lines to the left.
    /// </summary>
    public void AlignLeft()
    {
        _builder.Alignment = PdfTextAlign.Left;
    }

    /// <summary>
    /// Centers the lines.
    /// </summary>
    public void AlignCenter()
    {
        _builder.Alignment = PdfTextAlign.Center;
    }

    /// <summary>
    /// Aligns the lines to the right.
    /// </summary>
    public void AlignRight()
    {
        _builder.Alignment = PdfTextAlign.Right;
    }

    /// <summary>
    /// Sets the vertical space between paragraphs.
    /// </summary>
    /// <param name="value">The space in points.</param>
    public void ParagraphSpacing(double value)
    {
        _builder.SetIndent(value);
    }

    /// <summary>
    /// Adds text.
    /// </summary>
    /// <param name="text">The text.</param>
    /// <returns>The added text.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
    public TextSpan Span(string text)
    {
        Guard.NotNull(text, nameof(text));
        return _builder.AddText(text).Element;
    }

    /// <summary>
    /// Adds text followed by a line break.
    /// </summary>
    /// <param name="text">The text.</param>
    /// <returns>The added text.</returns>
    public TextSpan Line(string? text)
    {
        return _builder.AddLine(text).Element;
    }

    /// <summary>
    /// Adds an empty line.
    /// </summary>
    /// <returns>The added line.</returns>
    public TextSpan EmptyLine()
    {
        return _builder.AddLine().Element;
    }

    /// <summary>
    /// Adds the number of the current page.
    /// </summary>
    /// <returns>The page number.</returns>
    public TextPageNumber CurrentPageNumber()
    {
        return _builder.AddNamedValue(null).Element;
    }

    /// <summary>
    /// Adds the number of pages in the document.
    /// </summary>
    /// <returns>The page number.</returns>
    public TextPageNumber TotalPages()
    {
        return _builder.AddTitledValue(null).Element;
    }

    /// <summary>
    /// Adds the number of the current page counted from the first page of a section.
    /// </summary>
    /// <param name="sectionName">The section name.</param>
    /// <returns>The page number.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="sectionName"/> is <c>null</c>.</exception>
    public TextPageNumber PageNumberWithinSection(string sectionName)
    {
        Guard.NotNull(sectionName, nameof(sectionName));
        return _builder.AddNamedValue(sectionName).Element;
    }

    /// <summary>
    /// Adds the number of pages a section spans.
    /// </summary>
    /// <param name="sectionName">The section name.</param>
    /// <returns>The page number.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="sectionName"/> is <c>null</c>.</exception>
    public TextPageNumber TotalPagesWithinSection(string sectionName)
    {
        Guard.NotNull(sectionName, nameof(sectionName));
        return _builder.AddTitledValue(sectionName).Element;
    }

    /// <summary>
    /// Adds the number of the first page of a section.
    /// </summary>
    /// <param name="sectionName">The section name.</param>
    /// <returns>The page number.</returns>
    public TextPageNumber BeginPageNumberOfSection(string sectionName)
    {
        return _builder.AddKeyedValue(sectionName).Element;
    }

    /// <summary>
    /// Adds the number of the last page of a section.
    /// </summary>
    /// <param name="sectionName">The section name.</param>
    /// <returns>The page number.</returns>
    public TextPageNumber EndPageNumberOfSection(string sectionName)
    {
        return _builder.AddIdValue(sectionName).Element;
    }

    /// <summary>
    /// Adds text that links to a section.
    /// </summary>
    /// <param name="text">The text.</param>
    /// <param name="sectionName">The section name.</param>
    /// <returns>The added text.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="text"/> or <paramref name="sectionName"/> is <c>null</c>.</exception>
    /// <exception cref="ArgumentException"><paramref name="sectionName"/> is empty.</exception>
    public TextSpan SectionLink(string text, string sectionName)
    {
        Guard.NotNull(text, nameof(text));
        Guard.NotNull(sectionName, nameof(sectionName));
        return _builder.AddSection(text, sectionName).Element;
    }

    /// <summary>
    /// Adds text that links to a URL.
    /// </summary>
    /// <param name="text">The text.</param>
    /// <param name="url">The URL.</param>
    /// <returns>The added text.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="text"/> or <paramref name="url"/> is <c>null</c>.</exception>
    public TextSpan Hyperlink(string text, Uri url)
    {
        Guard.NotNull(text, nameof(text));
        Guard.NotNull(url, nameof(url));
        return _builder.AddLink(text, url).Element;
    }

    /// <summary>
    /// Adds an element that sits on the baseline within the text.
    /// </summary>
    /// <returns>The container for the element.</returns>
    public LayoutContainer Element()
    {
        return _builder.ToContainer().Container;
    }
}
