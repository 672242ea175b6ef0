/*
 * Lays out items side by side. The width left after spacing is split between the items in
 * proportion to their sizes, and each item is measured at its share and the full height. The row
 * takes the tallest item's height. Items that finish while others go on to the next page are
 * marked drawn and skipped afterwards, until every item finishes and the marks clear. Prepare
 * clears the marks before a layout pass.
 */
using System;
using System.Collections.Generic;
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// Items side by side with spacing between them; the items share the width by their sizes.
/// </summary>
internal sealed class RowSettings : LayoutNode, BorderElement
{
    private readonly DocumentContext context;
    private readonly List<RowItem> items = new List<RowItem>();
    private readonly LazyValue<Row> element;

    public RowSettings(DocumentContext context)
    {
        this.context = context;
        element = new LazyValue<Row>(CreateElement);
    }

    public Row Element => element.Value;

    public double Spacing { get; set; }

    public LayoutDirection Orientation { get; set; }

    public ILayoutContainer AddItem(double size)
    {
        RowItem item = new RowItem(context, size);
        items.Add(item);
        return item;
    }

    public override void ForEachChild(Action<LayoutNode> handler)
    {
        foreach (RowItem item in items)
            handler(item);
    }

    public override void Prepare()
    {
        foreach (RowItem item in items)
            item.IsDrawn = false;
    }

    public override LayoutResult Measure(PdfSize availableSize)
    {
        double[] widths = GetWidths(availableSize);
        if (widths == null)
            return LayoutResult.MoreSpace();

        double height = 0;
        bool isComplete = true;
        for (int i = 0; i < items.Count; i++)
        {
            // Items finished on an earlier page add no height, so the row shrinks to what remains.
            if (items[i].IsDrawn)
                continue;

            LayoutResult result = items[i].Measure(new PdfSize(widths[i], availableSize.Height));
            // One item without room makes the whole row need more space.
            if (result.RequiresMoreSpace())
                return result;

            height = Math.Max(height, result.Height);
            isComplete &= result.IsComplete();
        }

        double width = GetTotalWidth(widths);
        // The row stays partial while any unfinished item is partial.
        return isComplete ? LayoutResult.Complete(width, height) : LayoutResult.Partial(width, height);
    }

    public override void Draw(PdfSize availableSize)
    {
        double[] widths = GetWidths(availableSize);
        if (widths == null)
            return;

        // Every item is drawn at the row's measured height, so shorter items get the same height
        // as the tallest.
        LayoutResult measured = Measure(availableSize);
        double x = 0;
        bool allDrawn = true;
        for (int i = 0; i < items.Count; i++)
        {
            RowItem item = items[i];
            if (!item.IsDrawn)
            {
                LayoutResult result = item.Measure(new PdfSize(widths[i], availableSize.Height));
                // Right to left, the first item goes to the right edge.
                double left = Orientation == LayoutDirection.RightToLeft ? availableSize.Width - x - widths[i] : x;
                // Example: width 100, widths 30 and 60, spacing 10, right to left: the first item
                // goes at 70 and the second at 0.
                Canvas.Translate(left, 0);
                item.Draw(new PdfSize(widths[i], measured.Height));
                Canvas.Translate(-left, 0);
                if (result.IsComplete())
                    item.IsDrawn = true;
            }

            allDrawn &= item.IsDrawn;
            // Spacing advances x for finished items too, so the remaining items keep their
            // positions on later pages.
            x += widths[i] + Spacing;
        }

        // A finished row starts over, so a row that repeats on every page shows all of it.
        if (allDrawn)
        {
            foreach (RowItem item in items)
                item.IsDrawn = false;
        }
    }

    private double GetTotalWidth(double[] widths)
    {
        // Spacing counts only between items, and zero items give width 0 rather than a negative
        // width.
        double width = Spacing * Math.Max(0, widths.Length - 1);
        foreach (double w in widths)
            width += w;

        return width;
    }

    /// <summary>
    /// The width of each item, or null when the spacing alone is too wide.
    /// </summary>
    private double[] GetWidths(PdfSize availableSize)
    {
        double left = availableSize.Width - Spacing * Math.Max(0, items.Count - 1);
        // Within Epsilon of zero the row still lays out, with widths taken from a remaining width
        // of 0.
        if (left < -LayoutOptions.Epsilon)
            return null;

        double relative = 0;
        foreach (RowItem item in items)
            relative += item.Size;

        double[] widths = new double[items.Count];
        // Example: width 100, spacing 10, sizes 1 and 3 leave 90, giving widths 22.5 and 67.5.
        // When all sizes are zero, every width stays 0.
        if (relative > 0)
        {
            for (int i = 0; i < items.Count; i++)
                widths[i] = Math.Max(0, left) * items[i].Size / relative;
        }

        return widths;
    }

    private Row CreateElement()
    {
        return new Row(this);
    }
}
