using System;
using System.Collections.Generic;
using System.Linq;
using BitMiracle.Quaralix.Pdf;

/// <summary>
/// The cells of a table header, body or footer laid out in rows. Rows joined by cells that span
/// them stay on one page; rows that do not fit go to the next page.
/// </summary>
internal sealed class TableSection : LayoutNode
{
    private int firstRow;

    public List<TableColumnDefinition> Columns { get; set; } = new List<TableColumnDefinition>();

    public List<TableCell> Cells { get; } = new List<TableCell>();

    public bool Repeat { get; set; }

    public override void ForEachChild(Action<LayoutNode> handler)
    {
        foreach (TableCell cell in Cells)
            handler(cell);
    }

    public override void Prepare()
    {
        firstRow = 0;
    }

    public override LayoutResult Measure(PdfSize availableSize)
    {
        Plan plan = CreatePlan(availableSize);
        if (plan == null)
            return LayoutResult.MoreSpace();

        if (plan.NextRow >= plan.RowCount)
            return LayoutResult.Complete(plan.Width, plan.Height);

        return LayoutResult.Partial(plan.Width, plan.Height);
    }

    public override void Draw(PdfSize availableSize)
    {
        Plan plan = CreatePlan(availableSize);
        if (plan == null)
            return;

        foreach (TableCell cell in Cells)
        {
            if (cell.RowIndex < firstRow || cell.RowIndex >= plan.NextRow)
                continue;

            double x = Sum(plan.ColumnWidths, 0, cell.ColumnIndex);
            double y = plan.RowTops[cell.RowIndex - firstRow];
            double width = Sum(plan.ColumnWidths, cell.ColumnIndex, cell.ColumnSpan);
            double height = Sum(plan.RowHeights, cell.RowIndex - firstRow, cell.RowSpan);
            Canvas.Translate(x, y);
            cell.Draw(new PdfSize(width, height));
            Canvas.Translate(-x, -y);
        }

        // A finished section starts over, so a header or footer shows on every page.
        firstRow = plan.NextRow >= plan.RowCount ? 0 : plan.NextRow;
    }

    private static double Sum(List<double> values, int start, int count)
    {
        double sum = 0;
        for (int i = start; i < start + count && i < values.Count; i++)
            sum += values[i];

        return sum;
    }

    private List<double> GetColumnWidths(double availableWidth)
    {
        double constant = Columns.Sum(c => c.ConstantWidth);
        double relative = Columns.Sum(c => c.RelativeWidth);
        if (constant > availableWidth + LayoutOptions.Epsilon)
            return null;

        double unit = relative > 0 ? (availableWidth - constant) / relative : 0;
        return Columns.Select(c => c.ConstantWidth + c.RelativeWidth * unit).ToList();
    }

    private Plan CreatePlan(PdfSize availableSize)
    {
        List<double> widths = GetColumnWidths(availableSize.Width);
        if (widths == null)
            return null;

        Plan plan = new Plan { ColumnWidths = widths, Width = widths.Sum(), NextRow = firstRow };
        plan.RowCount = Cells.Count == 0 ? 0 : Cells.Max(c => c.RowIndex + c.RowSpan);
        int row = firstRow;
        while (row < plan.RowCount)
        {
            // The rows from here to the end of every cell that starts in them go together.
            int end = row;
            bool grown = true;
            while (grown)
            {
                grown = false;
                foreach (TableCell cell in Cells)
                {
                    if (cell.RowIndex >= row && cell.RowIndex <= end && cell.RowIndex + cell.RowSpan - 1 > end)
                    {
                        end = cell.RowIndex + cell.RowSpan - 1;
                        grown = true;
                    }
                }
            }

            double[] heights = MeasureRows(widths, row, end, availableSize.Height - plan.Height);
            if (heights == null)
                break;

            foreach (double height in heights)
            {
                plan.RowTops.Add(plan.Height);
                plan.RowHeights.Add(height);
                plan.Height += height;
            }

            row = end + 1;
            plan.NextRow = row;
        }

        // Rows are left but none fits: the section needs more space.
        if (plan.NextRow == firstRow && firstRow < plan.RowCount)
            return null;

        return plan;
    }

    /// <summary>
    /// Heights of the rows from first to last, or null when their cells do not fit completely in
    /// the height left. A cell spanning rows adds what it lacks to the last of them.
    /// </summary>
    private double[] MeasureRows(List<double> widths, int first, int last, double heightLeft)
    {
        double[] heights = new double[last - first + 1];
        IEnumerable<TableCell> cells = Cells
            .Where(c => c.RowIndex >= first && c.RowIndex <= last)
            .OrderBy(c => c.RowSpan)
            .ThenBy(c => c.Order);

        foreach (TableCell cell in cells)
        {
            double width = Sum(widths, cell.ColumnIndex, cell.ColumnSpan);
            LayoutResult result = cell.Measure(new PdfSize(width, Math.Max(0, heightLeft)));
            if (!result.IsComplete())
                return null;

            int start = cell.RowIndex - first;
            double spanned = 0;
            for (int i = start; i < start + cell.RowSpan; i++)
                spanned += heights[i];

            if (result.Height > spanned)
                heights[start + cell.RowSpan - 1] += result.Height - spanned;
        }

        if (heights.Sum() > heightLeft + LayoutOptions.Epsilon)
            return null;

        return heights;
    }

    private sealed class Plan
    {
        public List<double> ColumnWidths;
        public readonly List<double> RowTops = new List<double>();
        public readonly List<double> RowHeights = new List<double>();
        public double Width;
        public double Height;
        public int RowCount;
        public int NextRow;
    }
}
