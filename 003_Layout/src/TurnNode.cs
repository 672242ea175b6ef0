using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Turns its content by quarter turns clockwise; the width and height of the content swap with
/// each odd turn.
/// </summary>
internal sealed class TurnNode : LayoutComponentBase
{
    public TurnNode(DocumentContext context)
        : base(context)
    {
    }

    /// <summary>
    /// Quarter turns clockwise; negative values turn counterclockwise.
    /// </summary>
    public int Turns { get; set; }

    private int NormalizedTurns => ((Turns % 4) + 4) % 4;

    public override LayoutResult Measure(PdfSize availableSize)
    {
        bool swap = NormalizedTurns % 2 == 1;
        LayoutResult result = ChildNode.Measure(swap ? Swap(availableSize) : availableSize);
        if (result.RequiresMoreSpace() || !swap)
            return result;

        return result.WithSize(result.Height, result.Width);
    }

    public override void Draw(PdfSize availableSize)
    {
        int turns = NormalizedTurns;
        double x = turns == 1 || turns == 2 ? availableSize.Width : 0;
        double y = turns == 2 || turns == 3 ? availableSize.Height : 0;
        Canvas.Translate(x, y);
        Canvas.Rotate(90 * turns);
        ChildNode.Draw(turns % 2 == 1 ? Swap(availableSize) : availableSize);
        Canvas.Rotate(-90 * turns);
        Canvas.Translate(-x, -y);
    }

    private static PdfSize Swap(PdfSize size)
    {
        return new PdfSize(size.Height, size.Width);
    }
}
