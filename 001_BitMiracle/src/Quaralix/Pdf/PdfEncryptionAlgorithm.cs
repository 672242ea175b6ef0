namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// The algorithms a document can be encrypted with.
    /// </summary>
    public enum PdfEncryptionAlgorithm
    {
        /// <summary>
        /// RC4 with a 40-bit key (security handler revision 2, PDF 1.1).
        /// </summary>
        Rc4Key40,

        /// <summary>
        /// RC4 with a 128-bit key (security handler revision 3, PDF 1.4).
        /// </summary>
        Rc4Key128,

        /// <summary>
        /// AES with a 128-bit key (security handler revision 4, PDF 1.6).
        /// </summary>
        Aes128,

        /// <summary>
        /// AES with a 256-bit key (security handler revision 6, PDF 1.7 extension level 8 and
        /// PDF 2.0).
        /// </summary>
        Aes256,
    }
}
