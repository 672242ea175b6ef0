using System.Collections.Generic;

using BitMiracle.Quaralix.Pdf.Internal.Fonts;

namespace BitMiracle.Quaralix.Pdf
{
    public sealed partial class PdfDocument
    {
        /// <summary>
        /// Returns the fonts that the pages use (in their content, the forms they draw and the
        /// appearances of their annotations), each font once.
        /// </summary>
        public IList<PdfFont> GetFonts()
        {
            List<PdfFont> fonts = new List<PdfFont>();
            foreach (FontImpl font in InternalDocument.GetFontsManager().GetUsedFonts())
                fonts.Add(font.Public);

            return fonts;
        }

        /// <summary>
        /// Merges equal fonts (the same font dictionaries and the same embedded font program):
        /// every page, form and annotation that uses one of them is pointed at a single copy. The
        /// other copies are no longer used and are left out when the document is saved with
        /// unused objects removed.
        /// </summary>
        public void ReplaceDuplicateFonts()
        {
            InternalDocument.GetFontsManager().ReplaceDuplicateFonts();
        }
    }
}
