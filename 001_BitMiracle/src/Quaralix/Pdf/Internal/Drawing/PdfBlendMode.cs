namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// The separable blend modes of PDF, by their /BM names.
    /// </summary>
    internal enum PdfBlendMode
    {
        Normal,
        Multiply,
        Screen,
        Overlay,
        Darken,
        Lighten,
        ColorDodge,
        ColorBurn,
        HardLight,
        SoftLight,
        Difference,
        Exclusion
    }
}
