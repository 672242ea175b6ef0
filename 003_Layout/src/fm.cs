using BitMiracle.Quaralix.Pdf;

/// <summary>
/// What a line piece is measured with.
/// </summary>
internal sealed class fm
{
    /// <summary>
    /// Built anew for each piece that eh measures; nothing changes after construction.
    /// </summary>
    public fm(AnchorRegistry anchors, int startIndex, PdfSize availableSize, bool firstInBlock, bool firstInLine)
    {
        bpj = anchors;
        bpk = startIndex;
        bpl = availableSize;
        bpm = firstInBlock;
        bpn = firstInLine;
    }

    public AnchorRegistry bpj { get; }

    public int bpk { get; }

    public PdfSize bpl { get; }

    public bool bpm { get; }

    public bool bpn { get; }
}
