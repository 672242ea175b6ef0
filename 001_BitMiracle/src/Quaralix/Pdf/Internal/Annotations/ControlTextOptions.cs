namespace BitMiracle.Quaralix.Pdf.Internal.Annotations
{
    /// <summary>
    /// Text settings (font, size, colour) of a form control.
    /// </summary>
    internal partial class ControlTextOptions
    {
    }
}
