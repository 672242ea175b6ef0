namespace BitMiracle.Quaralix.Pdf.Internal.Annotations
{
    /// <summary>
    /// A widget annotation: the visible part of a form field.
    /// </summary>
    internal partial class WidgetImpl
    {
    }
}
