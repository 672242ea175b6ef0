namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// Loads the data of fonts that are installed outside the document.
    /// </summary>
    public interface IFontLoader
    {
        /// <summary>
        /// Loads a font.
        /// </summary>
        /// <param name="familyName">Name of the font family.</param>
        /// <param name="bold"><b>true</b> for a bold font.</param>
        /// <param name="italic"><b>true</b> for an italic font.</param>
        /// <returns>The font data, or <b>null</b> if there is no such font.</returns>
        byte[] Load(string familyName, bool bold, bool italic);
    }
}
