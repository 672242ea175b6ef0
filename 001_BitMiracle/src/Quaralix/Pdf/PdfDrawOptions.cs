namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// Settings for drawing a page on a device: the resolution of the device, in dots per inch.
    /// </summary>
    internal sealed partial class PdfDrawOptions
    {
        private PdfDrawOptions()
        {
            HorizontalResolution = 72;
            VerticalResolution = 72;
        }

        public double HorizontalResolution { get; set; }
        public double VerticalResolution { get; set; }

        public static PdfDrawOptions Create()
        {
            return new PdfDrawOptions();
        }
    }
}
