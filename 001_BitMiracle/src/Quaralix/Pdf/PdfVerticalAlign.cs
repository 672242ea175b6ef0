namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// The vertical alignment of content.
    /// </summary>
    public enum PdfVerticalAlign
    {
        /// <summary>
        /// Aligned to the top edge.
        /// </summary>
        Top,

        /// <summary>
        /// Centred.
        /// </summary>
        Center,

        /// <summary>
        /// Aligned to the bottom edge.
        /// </summary>
        Bottom,
    }
}
