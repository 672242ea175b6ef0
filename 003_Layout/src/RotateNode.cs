using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Rotates its content by an angle in degrees, clockwise around its top left corner; the space it
/// takes does not change.
/// </summary>
internal sealed class RotateNode : LayoutComponentBase
{
    public RotateNode(DocumentContext context)
        : base(context)
    {
    }

    public double Angle { get; set; }

    public override void Draw(PdfSize availableSize)
    {
        Canvas.Rotate(Angle);
        base.Draw(availableSize);
        Canvas.Rotate(-Angle);
    }
}
