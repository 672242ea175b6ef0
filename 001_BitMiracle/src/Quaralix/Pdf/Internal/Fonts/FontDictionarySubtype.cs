namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
    /// <summary>
    /// The /Subtype of a font dictionary.
    /// </summary>
    internal enum FontDictionarySubtype
    {
        Unknown,
        Type0,
        Type1,
        MMType1,
        Type3,
        TrueType,
        CIDFontType0,
        CIDFontType2,
    }
}
