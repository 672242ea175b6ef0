namespace BitMiracle.Quaralix.Pdf.Internal.Layers
{
    /// <summary>
    /// An optional content group (a layer).
    /// </summary>
    internal partial class LayerImpl
    {
    }
}
