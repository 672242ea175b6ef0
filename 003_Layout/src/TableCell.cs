/// <summary>
/// A table cell: its position and spans in rows and columns, and its content. A position not
/// given is found when the table is built.
/// </summary>
internal sealed class TableCell : LayoutComponentBase
{
    private int? rowIndex;
    private int? columnIndex;

    public TableCell(DocumentContext context)
        : base(context)
    {
    }

    public int RowIndex
    {
        get { return rowIndex ?? 0; }
        set { rowIndex = value; }
    }

    public int ColumnIndex
    {
        get { return columnIndex ?? 0; }
        set { columnIndex = value; }
    }

    public int RowSpan { get; set; } = 1;

    public int ColumnSpan { get; set; } = 1;

    /// <summary>
    /// The place of the cell in the order it was added.
    /// </summary>
    public int Order { get; set; }

    /// <summary>
    /// Sets the spans, and the row and column that are given.
    /// </summary>
    public void SetPosition(int? row, int? column, int rowSpan, int columnSpan)
    {
        rowIndex = row ?? rowIndex;
        columnIndex = column ?? columnIndex;
        RowSpan = rowSpan;
        ColumnSpan = columnSpan;
    }

    public bool IsRowSet()
    {
        return rowIndex.HasValue;
    }

    public bool IsColumnSet()
    {
        return columnIndex.HasValue;
    }
}
