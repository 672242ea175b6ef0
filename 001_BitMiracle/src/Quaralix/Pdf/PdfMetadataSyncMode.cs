namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// Which source is preferred when the document information dictionary and the XMP metadata
    /// of a document disagree.
    /// </summary>
    public enum PdfMetadataSyncMode
    {
        /// <summary>The values of the XMP metadata are preferred.</summary>
        PreferMetadata,

        /// <summary>The values of the document information dictionary are preferred.</summary>
        PreferInfo,
    }
}
