/*
 * Draws the content first and then four filled strips along its edges, so the border lies over the
 * content instead of pushing it inward. Appearance returns a public Border built around this node
 * the first time it is read.
 */
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// Draws a border of its own thickness on each side, inside the space of its content.
/// </summary>
internal sealed class BorderSettings : LayoutComponentBase
{
    /// <summary>
    /// Built on the first read of Appearance, so a node whose Border is never asked for creates
    /// none.
    /// </summary>
    private readonly LazyValue<Border> appearance;

    public BorderSettings(DocumentContext context)
        : base(context)
    {
        appearance = new LazyValue<Border>(CreateAppearance);
    }

    public Border Appearance => appearance.Value;

    public PdfColor BorderColor { get; set; } = PdfDefaults.DefaultColor;

    public int BorderColorOpacity { get; set; } = 100;

    public double Left { get; set; }

    public double Right { get; set; }

    public double Top { get; set; }

    public double Bottom { get; set; }

    public override void Draw(PdfSize availableSize)
    {
        // The content is drawn before the strips, so any content reaching the edges is covered by
        // the border.
        base.Draw(availableSize);

        double width = availableSize.Width;
        double height = availableSize.Height;
        Canvas.FillRectangle(new PdfRectangle(0, 0, Left, height), BorderColor, BorderColorOpacity);
        // The right and bottom strips are measured back from the far edge: with width 100 and
        // Right 2, the strip covers x from 98 to 100.
        Canvas.FillRectangle(new PdfRectangle(width - Right, 0, Right, height), BorderColor, BorderColorOpacity);
        Canvas.FillRectangle(new PdfRectangle(0, 0, width, Top), BorderColor, BorderColorOpacity);
        Canvas.FillRectangle(new PdfRectangle(0, height - Bottom, width, Bottom), BorderColor, BorderColorOpacity);
    }

    private Border CreateAppearance()
    {
        return new Border(this);
    }
}
