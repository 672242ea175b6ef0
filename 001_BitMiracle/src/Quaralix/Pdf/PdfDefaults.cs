namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// The values a new canvas starts with.
    /// </summary>
    public static partial class PdfDefaults
    {
        /// <summary>
        /// The colour of the pen and the brush of a new canvas: black.
        /// </summary>
        public static PdfColor DefaultColor
        {
            get { return new PdfGrayColor(0); }
        }
    }
}
