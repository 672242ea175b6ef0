namespace BitMiracle.Quaralix.Pdf.Internal.Encodings
{
    /// <summary>
    /// A single-byte character encoding: each byte stands for one character.
    /// </summary>
    internal partial interface ICharacterEncoding
    {
        string GetString(byte[] bytes);
    }
}
