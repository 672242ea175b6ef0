namespace BitMiracle.Quaralix.Pdf.Internal
{
    /// <summary>
    /// The standard stream filters. The member names are the filter names written in files.
    /// </summary>
    internal enum Filter
    {
        None,
        ASCIIHexDecode,
        ASCII85Decode,
        LZWDecode,
        FlateDecode,
        RunLengthDecode,
        CCITTFaxDecode,
        JBIG2Decode,
        DCTDecode,
        JPXDecode,
        Crypt,
    }
}
