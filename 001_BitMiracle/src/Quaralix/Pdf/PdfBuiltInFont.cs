namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// The standard 14 fonts that every PDF viewer has. A document uses them without embedding
    /// a font program.
    /// </summary>
    public enum PdfBuiltInFont
    {
        /// <summary>Courier.</summary>
        Courier,

        /// <summary>Courier-Bold.</summary>
        CourierBold,

        /// <summary>Courier-Oblique.</summary>
        CourierOblique,

        /// <summary>Courier-BoldOblique.</summary>
        CourierBoldOblique,

        /// <summary>Helvetica.</summary>
        Helvetica,

        /// <summary>Helvetica-Bold.</summary>
        HelveticaBold,

        /// <summary>Helvetica-Oblique.</summary>
        HelveticaOblique,

        /// <summary>Helvetica-BoldOblique.</summary>
        HelveticaBoldOblique,

        /// <summary>Times-Roman.</summary>
        TimesRoman,

        /// <summary>Times-Bold.</summary>
        TimesBold,

        /// <summary>Times-Italic.</summary>
        TimesItalic,

        /// <summary>Times-BoldItalic.</summary>
        TimesBoldItalic,

        /// <summary>Symbol.</summary>
        Symbol,

        /// <summary>ZapfDingbats.</summary>
        ZapfDingbats
    }
}
