namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// The compression of an image's data, as the filters of its stream give it.
    /// </summary>
    public enum PdfImageCompression
    {
        /// <summary>CCITT Group 4 fax (CCITTFaxDecode with K &lt; 0).</summary>
        Group4Fax,

        /// <summary>JPEG (DCTDecode).</summary>
        Jpeg,

        /// <summary>JPEG 2000 (JPXDecode).</summary>
        Jpeg2000,

        /// <summary>LZW (LZWDecode).</summary>
        LZW,

        /// <summary>Flate (FlateDecode).</summary>
        Flate,

        /// <summary>Run-length encoding (RunLengthDecode).</summary>
        RunLength,

        /// <summary>Not compressed.</summary>
        None,

        /// <summary>CCITT Group 3 fax (CCITTFaxDecode with K ≥ 0).</summary>
        Group3Fax,

        /// <summary>JBIG2 (JBIG2Decode).</summary>
        Jbig2,
    }
}
