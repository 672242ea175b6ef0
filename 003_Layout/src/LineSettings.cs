/*
 * Measures and draws a straight line. The line asks only for its thickness across its direction
 * and claims no length, so it stretches over whatever length it is drawn in. The stroke runs along
 * the middle of that thickness, and the Line object is created on first access and then kept.
 */
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// A horizontal or vertical line of the set thickness across the available space.
/// </summary>
internal sealed class LineSettings : LayoutNode
{
    private readonly bool isVertical;
    private readonly double thickness;
    private readonly LazyValue<Line> line;

    public LineSettings(bool isVertical, double thickness)
    {
        this.isVertical = isVertical;
        this.thickness = thickness;
        line = new LazyValue<Line>(CreateLine);
    }

    public Line Line => line.Value;

    public PdfColor LineColor { get; set; } = PdfDefaults.DefaultColor;

    public int LineColorOpacity { get; set; } = 100;

    public PdfDashPattern DashPattern { get; set; }

    public override LayoutResult Measure(PdfSize availableSize)
    {
        if (isVertical)
        {
            // A vertical line needs its thickness in width: thickness 2 in width 1.5 gives
            // MoreSpace, while width 1.9995 still fits within Epsilon.
            if (thickness > availableSize.Width + LayoutOptions.Epsilon)
                return LayoutResult.MoreSpace();

            return LayoutResult.Complete(thickness, 0);
        }

        if (thickness > availableSize.Height + LayoutOptions.Epsilon)
            return LayoutResult.MoreSpace();

        return LayoutResult.Complete(0, thickness);
    }

    public override void Draw(PdfSize availableSize)
    {
        // The stroke is centred half a thickness in, so a 2-point line drawn at offset 1 covers 0
        // to 2, the space it measured.
        double half = thickness / 2;
        if (isVertical)
            Canvas.DrawLine(new PdfPoint(half, 0), new PdfPoint(half, availableSize.Height), thickness, LineColor, LineColorOpacity, DashPattern);
        else
            Canvas.DrawLine(new PdfPoint(0, half), new PdfPoint(availableSize.Width, half), thickness, LineColor, LineColorOpacity, DashPattern);
    }

    private Line CreateLine()
    {
        return new Line(this);
    }
}
