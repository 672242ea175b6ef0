namespace BitMiracle.Quaralix.Pdf.Internal
{
    /// <summary>
    /// Value limits of the library.
    /// </summary>
    internal static partial class Limit
    {
        /// <summary>
        /// The largest magnitude a real number object may hold, that of the largest value
        /// a single-precision float can take (the real range named by the PDF specification).
        /// </summary>
        public const double MaxReal = 3.403e+38;

        public const double MinReal = -MaxReal;
    }
}
