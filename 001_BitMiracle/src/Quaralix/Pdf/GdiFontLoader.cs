using System.Drawing;
using System.Drawing.Text;

using drawing = System.Drawing;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// Callback that is called by library when it needs to load a TTF font file. This implementation
    /// uses GDI+.
    /// </summary>
    /// <remarks>
    /// Library has ability to process embedded fonts and small fonts like Arial, Helvetica, etc.
    /// But if font is missing from the document and from the current OS then library throws
    /// PdfException with description "Could not find font file.".
    /// If you expect that target platform doesn't have the font that is absent from the document,
    /// pass an instance of <see cref="GdiFontLoader" /> to <see cref="PdfDocument.FontLoader"/>.
    /// </remarks>
    public sealed class GdiFontLoader : IFontLoader
    {
        /// <summary>
        /// Loads a font file by family name.
        /// </summary>
        /// <param name="familyName">Font name. For example, Arial or Tahoma.</param>
        /// <param name="bold">Whether a bold font is requested.</param>
        /// <param name="italic">Whether an italic face of the font is requested.</param>
        /// <returns>
        /// A byte array containing the font file, or <c>null</c> if the font couldn't be found.
        /// </returns>
        public byte[] Load(string familyName, bool bold, bool italic)
        {
            // The result of the lookup is returned unchanged, so a null result reaches the caller
            // as is and no exception is raised here. Callers must check for null before using the
            // bytes. Whether bold and italic are honoured depends entirely on the lookup.
            return InstalledFonts.Load(familyName, bold, italic);
        }
    }
}
