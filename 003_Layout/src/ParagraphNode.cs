using System;
using System.Collections.Generic;
using BitMiracle.Quaralix.Pdf;

/// <summary>
/// A paragraph: line pieces laid out in lines that wrap at the available width. Lines that do not
/// fit the available height go to the next page; the position reached is kept between pages.
/// </summary>
internal sealed class ParagraphNode : LayoutNode, ShapeElement
{
    private readonly DocumentContext document;
    private readonly List<LineItem> items = new List<LineItem>();
    private int itemIndex;
    private int textIndex;

    public ParagraphNode(DocumentContext document)
    {
        this.document = document;
    }

    /// <summary>
    /// Horizontal alignment of the lines; null aligns them to the left.
    /// </summary>
    public PdfTextAlign? Alignment { get; set; }

    /// <summary>
    /// True for a line with no pieces, which is not laid out.
    /// </summary>
    public bool IsEmpty => items.Count == 0;

    public void Add(LineItem item)
    {
        items.Add(item);
    }

    public override void ForEachChild(Action<LayoutNode> handler)
    {
        foreach (LineItem item in items)
            item.Visit(handler);
    }

    public override void Prepare()
    {
        itemIndex = 0;
        textIndex = 0;
    }

    /// <summary>
    /// Text runs keep their own settings and take the rest from the inherited style; inline
    /// elements get it through the usual style walk.
    /// </summary>
    public void ApplyTextStyle(TextStyleModel style)
    {
        foreach (LineItem item in items)
        {
            if (item is TextRunSpan span)
                span.Style = span.Style.MergeKeepingThis(style);

            item.Visit(node => ElementBuilder.ApplyStyle(node, style));
        }
    }

    public override LayoutResult Measure(PdfSize availableSize)
    {
        if (items.Count == 0)
            return LayoutResult.Empty();

        List<LineCollection> lines = BuildLines(availableSize, out int nextItem, out _);
        if (lines.Count == 0)
            return LayoutResult.MoreSpace();

        double width = 0;
        double height = 0;
        foreach (LineCollection line in lines)
        {
            width = Math.Max(width, line.Width);
            height += line.Bottom - line.Top;
        }

        if (nextItem >= items.Count)
            return LayoutResult.Complete(width, height);

        return LayoutResult.Partial(width, height);
    }

    public override void Draw(PdfSize availableSize)
    {
        if (items.Count == 0)
            return;

        List<LineCollection> lines = BuildLines(availableSize, out int nextItem, out int nextText);
        double y = 0;
        foreach (LineCollection line in lines)
        {
            double lineHeight = line.Bottom - line.Top;
            double baseline = y - line.Top;
            double x = 0;
            if (Alignment == PdfTextAlign.Center)
                x = (availableSize.Width - line.Width) / 2;
            else if (Alignment == PdfTextAlign.Right)
                x = availableSize.Width - line.Width;

            foreach (TextLineElement element in line.Lines)
            {
                LineMeasurement m = element.Measurement;
                RenderContext renderContext = new RenderContext(Canvas, Anchors)
                {
                    StartIndex = m.StartIndex,
                    EndIndex = m.EndIndex,
                    Offset = line.Top,
                    Size = new PdfSize(m.Width, lineHeight),
                };

                Canvas.Translate(x, baseline);
                element.Item.Draw(renderContext);
                Canvas.Translate(-x, -baseline);
                x += m.Width;
            }

            y += lineHeight;
        }

        // A finished paragraph starts over, so content that repeats on every page shows it again.
        if (nextItem >= items.Count)
        {
            itemIndex = 0;
            textIndex = 0;
        }
        else
        {
            itemIndex = nextItem;
            textIndex = nextText;
        }
    }

    private List<LineCollection> BuildLines(PdfSize availableSize, out int nextItem, out int nextText)
    {
        List<LineCollection> lines = new List<LineCollection>();
        int item = itemIndex;
        int text = textIndex;
        double height = 0;
        while (item < items.Count)
        {
            int lineItem = item;
            int lineText = text;
            List<TextLineElement> elements = NextLine(availableSize, ref lineItem, ref lineText);
            if (elements.Count == 0)
                break;

            LineCollection line = new LineCollection(elements.ToArray());
            double lineHeight = line.Bottom - line.Top;
            if (height + lineHeight > availableSize.Height + LayoutOptions.Epsilon)
                break;

            height += lineHeight;
            lines.Add(line);
            item = lineItem;
            text = lineText;
        }

        nextItem = item;
        nextText = text;
        return lines;
    }

    private List<TextLineElement> NextLine(PdfSize availableSize, ref int item, ref int text)
    {
        List<TextLineElement> elements = new List<TextLineElement>();
        double usedWidth = 0;
        while (item < items.Count)
        {
            // Leading spaces are kept only at the very start of the paragraph, and a word may be
            // split only when it is the first piece of its line.
            bool firstInBlock = item == 0 && text == 0;
            PlacementContext context = new PlacementContext(Anchors, text, new PdfSize(availableSize.Width - usedWidth, availableSize.Height), firstInBlock, elements.Count == 0);
            LineMeasurement m = items[item].Measure(context);
            if (m == null)
                break;

            elements.Add(new TextLineElement(items[item], m));
            usedWidth += m.Width;
            if (!m.IsLast)
            {
                text = m.NextIndex;
                break;
            }

            item++;
            text = 0;
        }

        return elements;
    }
}
