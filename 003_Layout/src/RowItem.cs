/// <summary>
/// One item of a row: it takes a share of the row width.
/// </summary>
internal sealed class RowItem : LayoutComponentBase
{
    public RowItem(DocumentContext context, double size)
        : base(context)
    {
        Size = size;
    }

    public double Size { get; }

    /// <summary>
    /// Set once the item is drawn completely while other items of the row go on.
    /// </summary>
    public bool IsDrawn { get; set; }
}
