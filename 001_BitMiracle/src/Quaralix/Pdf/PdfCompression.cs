namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// The compression applied to streams when a document is saved.
    /// </summary>
    public enum PdfCompression
    {
        /// <summary>Streams are written without compression (their filters are removed).</summary>
        None,

        /// <summary>Streams not compressed yet are compressed with the Flate method.</summary>
        Flate,
    }
}
