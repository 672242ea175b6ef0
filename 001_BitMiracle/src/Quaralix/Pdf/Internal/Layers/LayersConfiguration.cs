namespace BitMiracle.Quaralix.Pdf.Internal.Layers
{
    /// <summary>
    /// An optional content configuration: which layers are shown by default.
    /// </summary>
    internal partial class LayersConfiguration
    {
    }
}
