/*
 * Carries what a piece needs to draw itself: the canvas and the anchor registry, fixed at
 * construction, plus the mutable glyph index range, vertical Offset and Size that the pieces' Draw
 * methods read.
 */
using BitMiracle.Quaralix.Pdf;

internal class RenderContext
{
    private readonly LayoutStyle canvas;
    private readonly AnchorRegistry source;

    private int startIndex;
    private int endIndex;
    private double offset;
    private PdfSize size;

    public RenderContext(LayoutStyle graphicsControl, AnchorRegistry evaluator)
    {
        canvas = graphicsControl;
        source = evaluator;
    }

    public LayoutStyle Canvas => canvas;
    public AnchorRegistry Source => source;
    public int StartIndex
    {
        get => startIndex;
        set => startIndex = value;
    }

    public int EndIndex
    {
        get => endIndex;
        set => endIndex = value;
    }

    public double Offset
    {
        get => offset;
        set => offset = value;
    }

    public PdfSize Size
    {
        get => size;
        set => size = value;
    }
}
