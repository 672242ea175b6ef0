namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// Clockwise rotation of a page when it is shown.
    /// </summary>
    public enum PdfRotation
    {
        /// <summary>
        /// Not rotated.
        /// </summary>
        None,

        /// <summary>
        /// Rotated by 90 degrees.
        /// </summary>
        Rotate90,

        /// <summary>
        /// Rotated by 180 degrees.
        /// </summary>
        Rotate180,

        /// <summary>
        /// Rotated by 270 degrees.
        /// </summary>
        Rotate270,
    }
}
