namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
    /// <summary>
    /// A font of a document.
    /// </summary>
    internal abstract partial class FontImpl
    {
    }
}
