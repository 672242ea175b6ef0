namespace BitMiracle.Quaralix.Pdf.Internal.Codecs
{
    /// <summary>
    /// The filter type byte that starts each row of PNG-predicted data (PNG specification,
    /// section 9.2).
    /// </summary>
    internal enum PngPredictorFilter
    {
        None = 0,
        Sub = 1,
        Up = 2,
        Average = 3,
        Paeth = 4
    }
}
