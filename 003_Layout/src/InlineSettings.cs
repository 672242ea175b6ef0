/*
 * BuildLines packs items into lines, starting at firstItem, and stops at the first line that does
 * not fit vertically. Measure reports that result. Draw rebuilds the same lines and then places
 * each item by the alignment and the direction. After drawing, firstItem moves to the first item
 * that was not drawn, and Prepare resets it.
 */
using System;
using System.Collections.Generic;
using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Items placed side by side in lines that wrap at the available width. Lines that do not fit the
/// available height go to the next page.
/// </summary>
internal sealed class InlineSettings : LayoutNode, BorderElement
{
    /// <summary>
    /// Index of the item the current page starts from.
    /// </summary>
    private int firstItem;

    public List<InlineItem> Items { get; } = new List<InlineItem>();

    public double ExtraHorizontalSpacing { get; set; }

    public double ExtraVerticalSpacing { get; set; }

    public HorizontalAlign? Horizontal { get; set; }

    public PdfVerticalAlign? Vertical { get; set; }

    public LayoutDirection Orientation { get; set; }

    public override void ForEachChild(Action<LayoutNode> handler)
    {
        foreach (InlineItem item in Items)
            handler(item);
    }

    public override void Prepare()
    {
        firstItem = 0;
    }

    public override LayoutResult Measure(PdfSize availableSize)
    {
        // With no items, the result is empty whatever the size.
        if (Items.Count == 0)
            return LayoutResult.Empty();

        List<List<Placed>> lines = BuildLines(availableSize, out int nextItem, out double width, out double height);
        // Not even one line fits, so this space can hold nothing.
        if (lines.Count == 0)
            return LayoutResult.MoreSpace();

        if (nextItem >= Items.Count)
            return LayoutResult.Complete(width, height);

        return LayoutResult.Partial(width, height);
    }

    public override void Draw(PdfSize availableSize)
    {
        List<List<Placed>> lines = BuildLines(availableSize, out int nextItem, out _, out _);
        double top = 0;
        foreach (List<Placed> line in lines)
        {
            double lineHeight = 0;
            double itemsWidth = 0;
            foreach (Placed placed in line)
            {
                lineHeight = Math.Max(lineHeight, placed.Size.Height);
                itemsWidth += placed.Size.Width;
            }

            // Width left over after the items and the base spacing. With width 200, items of 50
            // and 60 and spacing 10, free is 80: Center starts at 40, Right at 80, Justify spaces
            // the items by 90, and SpaceAround starts at about 26.7 and spaces them by about 36.7.
            double free = availableSize.Width - itemsWidth - ExtraHorizontalSpacing * (line.Count - 1);
            double x = 0;
            double spacing = ExtraHorizontalSpacing;
            switch (Horizontal ?? HorizontalAlign.Left)
            {
                case HorizontalAlign.Center:
                    x = free / 2;
                    break;
                case HorizontalAlign.Right:
                    x = free;
                    break;
                case HorizontalAlign.Justify:
                    // A justified line with one item keeps that item at the left.
                    if (line.Count > 1)
                        spacing += free / (line.Count - 1);
                    break;
                case HorizontalAlign.SpaceAround:
                    spacing += free / (line.Count + 1);
                    x = free / (line.Count + 1);
                    break;
            }

            foreach (Placed placed in line)
            {
                double y = top;
                // Items shorter than the tallest one in the line are shifted inside it. Without a
                // vertical alignment they stay at the top.
                if (Vertical == PdfVerticalAlign.Center)
                    y += (lineHeight - placed.Size.Height) / 2;
                else if (Vertical == PdfVerticalAlign.Bottom)
                    y += lineHeight - placed.Size.Height;

                // Right to left, the first item goes to the right edge.
                double left = Orientation == LayoutDirection.RightToLeft ? availableSize.Width - x - placed.Size.Width : x;
                // The origin is moved to the item and restored afterward, so each item draws from
                // its own origin.
                Canvas.Translate(left, y);
                placed.Item.Draw(placed.Size);
                Canvas.Translate(-left, -y);
                x += placed.Size.Width + spacing;
            }

            // The next line starts below the tallest item plus the vertical spacing.
            top += lineHeight + ExtraVerticalSpacing;
        }

        firstItem = nextItem >= Items.Count ? 0 : nextItem;
    }

    private List<List<Placed>> BuildLines(PdfSize availableSize, out int nextItem, out double width, out double height)
    {
        List<List<Placed>> lines = new List<List<Placed>>();
        width = 0;
        height = 0;
        int index = firstItem;
        while (index < Items.Count)
        {
            List<Placed> line = new List<Placed>();
            double lineWidth = 0;
            double lineHeight = 0;
            int next = index;
            while (next < Items.Count)
            {
                // Each item is measured with the whole available size, not the width left on the
                // line. An item that does not fit completely ends the line.
                LayoutResult result = Items[next].Measure(availableSize);
                if (!result.IsComplete())
                    break;

                double added = (line.Count == 0 ? 0 : ExtraHorizontalSpacing) + result.Width;
                // The first item of a line is always taken, even when it is wider than the space,
                // so an over-wide item still gets a line of its own.
                if (line.Count != 0 && lineWidth + added > availableSize.Width + LayoutOptions.Epsilon)
                    break;

                line.Add(new Placed { Item = Items[next], Size = (PdfSize)result });
                lineWidth += added;
                lineHeight = Math.Max(lineHeight, result.Height);
                next++;
            }

            // Vertical spacing is added only between lines.
            double top = lines.Count == 0 ? 0 : height + ExtraVerticalSpacing;
            // An empty line or a line below the bottom ends the page, and the items from index
            // onward continue on the next page.
            if (line.Count == 0 || top + lineHeight > availableSize.Height + LayoutOptions.Epsilon)
                break;

            lines.Add(line);
            height = top + lineHeight;
            width = Math.Max(width, lineWidth);
            index = next;
        }

        nextItem = index;
        return lines;
    }

    private sealed class Placed
    {
        public InlineItem Item;
        /// <summary>
        /// The measured size, which is also the size the item is drawn with.
        /// </summary>
        public PdfSize Size;
    }
}
