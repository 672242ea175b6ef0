namespace BitMiracle.Quaralix.Pdf.Gdi
{
    /// <summary>
    /// Class capable of loading external fonts using .NET GDI API.
    /// </summary>
    public sealed class GdiFontLoader : IFontLoader
    {
        /// <summary>
        /// Loads external font.
        /// </summary>
        /// <param name="familyName">Name of the font family.</param>
        /// <param name="bold"><b>true</b> if font is bold; otherwise, <b>false</b>.</param>
        /// <param name="italic"><b>true</b> if font is italic; otherwise, <b>false</b>.</param>
        /// <returns>
        /// An array of bytes that contains font data or <b>null</b> if the font was not found.
        /// </returns>
        public byte[] Load(string familyName, bool bold, bool italic)
        {
            // Returns whatever the font table reader yields, so a missing font comes back as null
            // rather than an exception.
            return FontTableReader.ReadFontBytes(familyName, bold, italic);
        }
    }
}
