/*
 * Carries what a line piece is measured with: the anchors, the index to start from, the size left
 * on the current line, and whether the piece opens the whole block or the current line.
 */
using BitMiracle.Quaralix.Pdf;

/// <summary>
/// What a line piece is measured with.
/// </summary>
internal sealed class PlacementContext
{
    public PlacementContext(AnchorRegistry anchors, int startIndex, PdfSize availableSize, bool firstInBlock, bool firstInLine)
    {
        Anchors = anchors;
        StartIndex = startIndex;
        AvailableSize = availableSize;
        FirstInBlock = firstInBlock;
        FirstInLine = firstInLine;
    }

    public AnchorRegistry Anchors { get; }

    public int StartIndex { get; }

    public PdfSize AvailableSize { get; }

    public bool FirstInBlock { get; }

    public bool FirstInLine { get; }
}
