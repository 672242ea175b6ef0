/*
 * Collects text, links, section references, page numbers and embedded containers into a list of
 * paragraph lines, splitting input text at line breaks. Each Add method appends pieces to the last
 * line or starts a new one through AddElement and StartNewLine. It returns a builder whose style
 * callback restyles those pieces. Layout runs after the additions: it fills in missing alignments,
 * applies the accumulated text style and attaches the lines to the container.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Layout;

internal sealed class TextLayoutBuilder
{
    private const string NewLine = "\n";
    private readonly DocumentContext document;
    private readonly List<ParagraphNode> lines;
    private readonly LazyValue<TextContainer> container;

    private TextStyleModel textStyle;
    private double indent;
    private PdfTextAlign? alignment;

    public TextLayoutBuilder(DocumentContext document)
    {
        lines = new List<ParagraphNode>();
        textStyle = TextStyleModel.Default;
        this.document = document;
        container = new LazyValue<TextContainer>(CreateContainer);
    }

    public TextContainer Container => container.Value;
    public PdfTextAlign? Alignment
    {
        get => alignment;
        set => alignment = value;
    }

    public void ApplyStyle(TextStyleModel style)
    {
        if (!style.IsValidFor(document))
        {
            throw new ArgumentException("The specified object is from another document and can not be used in this document.", nameof(style));
        }

        textStyle = textStyle.MergeOverriding(style);
    }

    public void ApplyStyleFrom(Func<TypographyModel, TextStyleModel> func)
    {
        TextStyleModel style = func.Invoke(document.Decorations);
        ApplyStyle(style);
    }

    public void SetIndent(double width)
    {
        indent = width;
    }

    public TextSpanBuilder AddText(string str)
    {
        return AddSpans(str, CreateRun);
    }

    /// <summary>
    /// A null string adds only a break, and AddLine("x") adds "x\n". That ends the current line
    /// with x and opens an empty line for later text.
    /// </summary>
    public TextSpanBuilder AddLine(string str = null)
    {
        if (str is null)
        {
            str = string.Empty;
        }

        return AddText(str + NewLine);
    }

    /// <summary>
    /// The page-number adders differ only in which registry value feeds the formatter; a null
    /// placeholder here selects CurrentPage instead of GetPagesBefore.
    /// </summary>
    public PageNumberElement AddNamedValue(string placeholder)
    {
        if (placeholder == null)
        {
            return CreatePageNumber(registry => registry.CurrentPage);
        }

        return CreatePageNumber(registry => registry.GetPagesBefore(placeholder));
    }

    public PageNumberElement AddTitledValue(string placeholder)
    {
        if (placeholder == null)
        {
            return CreatePageNumber(registry => registry.TotalPages);
        }

        return CreatePageNumber(registry => registry.GetPageCount(placeholder));
    }

    public PageNumberElement AddKeyedValue(string placeholder)
    {
        return CreatePageNumber(registry => registry.GetFirstPage(placeholder));
    }

    public PageNumberElement AddIdValue(string placeholder)
    {
        return CreatePageNumber(registry => registry.GetLastPage(placeholder));
    }

    public TextSpanBuilder AddSection(string text, string sectionName)
    {
        if (sectionName.Length == 0)
        {
            throw new ArgumentException("Section name cannot be empty", nameof(sectionName));
        }

        return AddSpans(text, str => new SectionSpan(document, str, sectionName));
    }

    public TextSpanBuilder AddLink(string text, Uri url)
    {
        var r = AddSpans(text, str => new LinkSpan(document, str, url));
        return r;
    }

    public ILayoutContainer ToContainer()
    {
        ContainerNode node = new ContainerNode(document);
        // The node is wrapped in a ContainerBlock and appended to the current line, and the caller
        // gets it back through AlignBottom and AddSpacer.
        AddElement(new ContainerBlock { Block = node }, false);

        return LayoutExtensions.AddSpacer(TextAlignExtensions.AlignBottom(node));
    }

    public void Layout(ILayoutContainer container)
    {
        foreach (ParagraphNode line in lines)
        {
            // Lines that set their own alignment keep it; the others take the builder's Alignment,
            // which may itself be null.
            line.Alignment ??= Alignment;
        }

        container = LayoutExtensions.WithTextStyle(container, textStyle);
        // A single line is attached directly; more lines go through LayoutColumns, which applies
        // the indent and skips empty lines.
        if (lines.Count == 1)
        {
            LayoutExtensions.AttachChild(container, lines[0]);
        }
        else
        {
            ScopedExtensions.Configure(container, LayoutColumns);
        }
    }

    private PageNumberElement CreatePageNumber(Func<AnchorRegistry, int?> field)
    {
        var span = new PageNumberSpan(document);
        AddElement(span, false);

        // The PageNumberElement constructor calls the formatter callback at once, so
        // span.Formatter becomes registry => formatter(field(registry)) with the default formatter
        // before this method returns.
        return new PageNumberElement(document,
            itemStyle => { span.Style = itemStyle; },
            formatter => { span.Formatter = registry => formatter(field(registry)); });
    }

    [SuppressMessage("Globalization", "CA1307:Specify StringComparison for clarity")]
    private TextSpanBuilder AddSpans(string str, Func<string, TextRunSpan> func)
    {
        // Windows line endings become a single break, and a lone \r also splits. For example,
        // "a\r\nb\n" gives the pieces "a", "b" and "".
        TextRunSpan[] array = str.Replace("\r\n", "\n").Split(new []{'\r', "\n"[0]}, StringSplitOptions.None).Select(func).ToArray();

        AddElement(array[0], false);
        for (int i = 1; i < array.Length; i++)
        {
            LineItem element = array[i];
            // A trailing empty piece, left by text that ends in a break, is not added to any line;
            // an empty line is opened instead, so the next addition starts there. For "a\nb\n", a
            // joins the current line, b starts a new line, and then an empty line is opened.
            if (element.IsEmpty && i == array.Length - 1)
            {
                StartNewLine();
            }
            else
            {
                AddElement(element, newLine: true);
            }
        }

        // The returned builder restyles every piece from this call, including a trailing empty
        // piece that was never added to a line.
        var span = new TextSpanBuilder(document, itemStyle =>
        {
            foreach (TextRunSpan item in array)
            {
                item.Style = itemStyle;
            }
        });
        return span;
    }

    private void AddElement(LineItem element, bool newLine)
    {
        if (newLine || lines.Count == 0)
        {
            StartNewLine().Add(element);
        }
        else
        {
            lines[lines.Count - 1].Add(element);
        }
    }

    private ParagraphNode StartNewLine()
    {
        var fragment = new ParagraphNode(document);
        lines.Add(fragment);
        return fragment;
    }

    private TextContainer CreateContainer()
    {
        return new TextContainer(this);
    }

    private TextRunSpan CreateRun(string p)
    {
        return new TextRunSpan(document, p);
    }

    private void LayoutColumns(ColumnSettings containerBlock)
    {
        // The indent value is applied as the column's vertical spacing, and empty lines are left
        // out; with no lines at all, nothing is attached.
        containerBlock.VerticalSpacing = indent;
        foreach (ParagraphNode line in lines.Where(l => !l.IsEmpty))
        {
            LayoutExtensions.AttachChild(containerBlock.Content(), line);
        }
    }
}
