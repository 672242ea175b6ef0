namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// How a shape is painted: its interior filled with the brush, its outline stroked with the
    /// pen, or both.
    /// </summary>
    public enum PdfDrawMode
    {
        /// <summary>
        /// The interior is filled with the brush.
        /// </summary>
        Fill,

        /// <summary>
        /// The outline is stroked with the pen.
        /// </summary>
        Stroke,

        /// <summary>
        /// The interior is filled, then the outline is stroked.
        /// </summary>
        FillAndStroke,
    }
}
