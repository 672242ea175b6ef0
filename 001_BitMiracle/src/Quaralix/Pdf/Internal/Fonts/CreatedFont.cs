namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
    /// <summary>
    /// A font added to the document by the library (not read from the file). Such a font can
    /// be embedded later, when the document is saved as PDF/A.
    /// </summary>
    internal abstract partial class CreatedFont : FontImpl
    {
        public abstract bool IsEmbeddable();

        public abstract void Embed();
    }
}
