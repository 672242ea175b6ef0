namespace BitMiracle.Quaralix.Pdf.Internal.Encodings
{
    /// <summary>
    /// Keeps the character encodings used by the fonts of a document.
    /// </summary>
    internal partial class CharacterEncodingManager
    {
    }
}
