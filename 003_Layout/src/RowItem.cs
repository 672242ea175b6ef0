/// <summary>
/// One item of a row: a constant width, a share of the width left, or the width of its content.
/// </summary>
internal sealed class RowItem : LayoutComponentBase
{
    public RowItem(DocumentContext context, RowItemKind kind, double size)
        : base(context)
    {
        Kind = kind;
        Size = size;
    }

    public RowItemKind Kind { get; }

    public double Size { get; }

    /// <summary>
    /// Set once the item is drawn completely while other items of the row go on.
    /// </summary>
    public bool IsDrawn { get; set; }
}

/// <summary>
/// How a row item takes its width.
/// </summary>
internal enum RowItemKind
{
    Constant,
    Relative,
    Auto,
}
