namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// The horizontal alignment of text.
    /// </summary>
    public enum PdfTextAlign
    {
        /// <summary>
        /// Aligned to the left edge.
        /// </summary>
        Left,

        /// <summary>
        /// Centred.
        /// </summary>
        Center,

        /// <summary>
        /// Aligned to the right edge.
        /// </summary>
        Right,
    }
}
