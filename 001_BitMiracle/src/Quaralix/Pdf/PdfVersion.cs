namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// Versions of the PDF format. The value of each member is the minor version digit.
    /// </summary>
    public enum PdfVersion
    {
        /// <summary>PDF 1.0</summary>
        Pdf10 = 0,

        /// <summary>PDF 1.1</summary>
        Pdf11 = 1,

        /// <summary>PDF 1.2</summary>
        Pdf12 = 2,

        /// <summary>PDF 1.3</summary>
        Pdf13 = 3,

        /// <summary>PDF 1.4</summary>
        Pdf14 = 4,

        /// <summary>PDF 1.5</summary>
        Pdf15 = 5,

        /// <summary>PDF 1.6</summary>
        Pdf16 = 6,

        /// <summary>PDF 1.7</summary>
        Pdf17 = 7,
    }
}
