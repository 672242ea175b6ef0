/*
 * Measure and Draw build the same Plan from the current firstItem. The header and footer are
 * measured first, the space between them is filled item by item, and the plan records the heights,
 * the width and the item to continue from. Draw then places the header, the items and the footer
 * with canvas translations and stores where the next page resumes. Prepare moves the resume point
 * back to the first item. A header or footer that cannot fit whole makes the column ask for more
 * space.
 */
using System;
using System.Collections.Generic;
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// Items stacked from top to bottom with spacing between them, under a header and over a footer
/// that repeat on every page. Items that do not fit go to the next page; the first item not yet
/// drawn completely is kept between pages.
/// </summary>
internal sealed class ColumnSettings : LayoutNode
{
    private readonly DocumentContext context;
    private readonly List<ContainerNode> items = new List<ContainerNode>();
    private readonly LazyValue<Column> element;
    private ContainerNode header;
    private ContainerNode footer;
    /// <summary>
    /// Index of the first item to lay out on the current page. Draw advances it and Prepare resets
    /// it to zero.
    /// </summary>
    private int firstItem;

    public ColumnSettings(DocumentContext context)
    {
        this.context = context;
        element = new LazyValue<Column>(CreateElement);
    }

    public Column Element => element.Value;

    public double VerticalSpacing { get; set; }

    public ILayoutContainer Header()
    {
        return header ?? (header = new ContainerNode(context));
    }

    public ILayoutContainer Footer()
    {
        return footer ?? (footer = new ContainerNode(context));
    }

    /// <summary>
    /// Adds a new item after the existing ones.
    /// </summary>
    public ILayoutContainer Content()
    {
        ContainerNode item = new ContainerNode(context);
        items.Add(item);
        return item;
    }

    public override void ForEachChild(Action<LayoutNode> handler)
    {
        if (header != null)
            handler(header);

        foreach (ContainerNode item in items)
            handler(item);

        if (footer != null)
            handler(footer);
    }

    public override void Prepare()
    {
        firstItem = 0;
    }

    public override LayoutResult Measure(PdfSize availableSize)
    {
        Plan plan = CreatePlan(availableSize);
        if (plan == null)
            return LayoutResult.MoreSpace();

        double height = plan.HeaderHeight + plan.ContentHeight + plan.FooterHeight;
        // NextItem counts the items placed completely. Once it is past the last item, nothing is
        // left for later pages.
        if (plan.NextItem >= items.Count)
            return LayoutResult.Complete(plan.Width, height);

        return LayoutResult.Partial(plan.Width, height);
    }

    public override void Draw(PdfSize availableSize)
    {
        Plan plan = CreatePlan(availableSize);
        if (plan == null)
            return;

        if (header != null)
            header.Draw(new PdfSize(availableSize.Width, plan.HeaderHeight));

        foreach (PlacedItem placed in plan.Items)
        {
            double y = plan.HeaderHeight + placed.Top;
            // The origin is moved to the item's top and moved back afterward, so each item draws
            // from its own origin and later offsets stay relative to the column.
            Canvas.Translate(0, y);
            // The item gets its measured height, not the rest of the page.
            placed.Item.Draw(new PdfSize(availableSize.Width, placed.Result.Height));
            Canvas.Translate(0, -y);
        }

        if (footer != null)
        {
            double y = plan.HeaderHeight + plan.ContentHeight;
            Canvas.Translate(0, y);
            footer.Draw(new PdfSize(availableSize.Width, plan.FooterHeight));
            Canvas.Translate(0, -y);
        }

        // A finished column starts over, so a column that repeats on every page shows all of it.
        firstItem = plan.NextItem >= items.Count ? 0 : plan.NextItem;
    }

    private Plan CreatePlan(PdfSize availableSize)
    {
        // The header and footer get the whole available size and must fit completely, because they
        // repeat on every page.
        LayoutResult headerResult = header?.Measure(availableSize) ?? LayoutResult.Empty();
        LayoutResult footerResult = footer?.Measure(availableSize) ?? LayoutResult.Empty();
        if (!headerResult.IsComplete() || !footerResult.IsComplete())
            return null;

        Plan plan = new Plan
        {
            HeaderHeight = headerResult.Height,
            FooterHeight = footerResult.Height,
            Width = Math.Max(headerResult.Width, footerResult.Width),
            NextItem = firstItem,
        };

        // Space left for items: a height of 500 with a header of 40 and a footer of 30 leaves 430.
        // A small negative value within Epsilon is tolerated, and the items then get zero height.
        double contentHeight = availableSize.Height - plan.HeaderHeight - plan.FooterHeight;
        if (contentHeight < -LayoutOptions.Epsilon)
            return null;

        double top = 0;
        for (int i = firstItem; i < items.Count; i++)
        {
            // Spacing is added only between placed items, never above the first one.
            if (plan.Items.Count != 0)
                top += VerticalSpacing;

            double remaining = contentHeight - top;
            if (remaining < -LayoutOptions.Epsilon)
                break;

            // Each item gets only the space below the items before it, clamped at zero.
            LayoutResult result = items[i].Measure(new PdfSize(availableSize.Width, Math.Max(0, remaining)));
            if (result.RequiresMoreSpace())
                break;

            plan.Items.Add(new PlacedItem { Item = items[i], Result = result, Top = top });
            plan.Width = Math.Max(plan.Width, result.Width);
            top += result.Height;
            plan.ContentHeight = top;
            // A partly fitting item ends the page. NextItem stays on it, so the next page
            // continues with that item.
            if (!result.IsComplete())
                break;

            plan.NextItem = i + 1;
        }

        // Nothing fits while items are left: the column needs more space.
        if (plan.Items.Count == 0 && firstItem < items.Count)
            return null;

        // With no items left, the plan holds only the header and the footer, and Measure reports
        // it complete.
        return plan;
    }

    private Column CreateElement()
    {
        return new Column(this);
    }

    private sealed class PlacedItem
    {
        public ContainerNode Item;
        public LayoutResult Result;
        /// <summary>
        /// Offset from the start of the content area, below the header.
        /// </summary>
        public double Top;
    }

    private sealed class Plan
    {
        public readonly List<PlacedItem> Items = new List<PlacedItem>();
        public double HeaderHeight;
        public double FooterHeight;
        public double ContentHeight;
        public double Width;
        public int NextItem;
    }
}
