using BitMiracle.Quaralix.Pdf;

/// <summary>
/// The outcome of measuring a node: the size it takes, and whether it needs more space than
/// given, fits only in part (the rest goes to the next pages) or fits completely.
/// </summary>
internal readonly struct LayoutResult
{
    private const int MoreSpaceKind = 0;
    private const int PartialKind = 1;
    private const int CompleteKind = 2;

    private readonly int kind;
    private readonly double width;
    private readonly double height;

    private LayoutResult(int kind, double width, double height)
    {
        this.kind = kind;
        this.width = width;
        this.height = height;
    }

    public double Width => width;

    public double Height => height;

    /// <summary>
    /// Complete, with no size.
    /// </summary>
    public static LayoutResult Empty()
    {
        return Complete(0, 0);
    }

    public static LayoutResult MoreSpace()
    {
        return new LayoutResult(MoreSpaceKind, 0, 0);
    }

    public static LayoutResult Partial(double width, double height)
    {
        return new LayoutResult(PartialKind, width, height);
    }

    public static LayoutResult Complete(double width, double height)
    {
        return new LayoutResult(CompleteKind, width, height);
    }

    public static explicit operator PdfSize(LayoutResult result)
    {
        return new PdfSize(result.width, result.height);
    }

    public bool RequiresMoreSpace()
    {
        return kind == MoreSpaceKind;
    }

    public bool IsPartial()
    {
        return kind == PartialKind;
    }

    public bool IsComplete()
    {
        return kind == CompleteKind;
    }

    /// <summary>
    /// The same kind of result with another size.
    /// </summary>
    public LayoutResult WithSize(double newWidth, double newHeight)
    {
        return new LayoutResult(kind, newWidth, newHeight);
    }

    public override string ToString()
    {
        string name = kind == MoreSpaceKind ? "RequiresMoreSpace" : (kind == PartialKind ? "Partial" : "Complete");
        return name + " " + width.ToString("0.##") + "x" + height.ToString("0.##");
    }
}
