/// <summary>
/// The measured part of one line piece: its width, its vertical metrics relative to the baseline
/// (ascent is negative, above the baseline) and the range of indexes it covers.
/// </summary>
internal sealed class LineMeasurement
{
    /// <summary>
    /// A piece with nothing to draw: an empty index range that ends the piece.
    /// </summary>
    public LineMeasurement(double width, double ascent, double descent, double lineHeight)
        : this(width, ascent, descent, lineHeight, 0, -1, 0, -1)
    {
    }

    public LineMeasurement(double width, double ascent, double descent, double lineHeight,
        int startIndex, int endIndex, int nextIndex, int totalIndex)
    {
        Width = width;
        Ascent = ascent;
        Descent = descent;
        Height = descent - ascent;
        LineHeight = lineHeight;
        StartIndex = startIndex;
        EndIndex = endIndex;
        NextIndex = nextIndex;
        TotalIndex = totalIndex;
    }

    public double Width { get; }

    public double Height { get; }

    public double Ascent { get; }

    public double Descent { get; }

    public double LineHeight { get; }

    public int StartIndex { get; }

    public int EndIndex { get; }

    public int NextIndex { get; }

    public int TotalIndex { get; }

    /// <summary>
    /// True when this part reaches the end of the piece.
    /// </summary>
    public bool IsLast => EndIndex == TotalIndex;
}
