using System.Collections.Generic;

namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
    /// <summary>
    /// Keeps the fonts of a document.
    /// </summary>
    internal partial class FontsManager
    {
        private readonly IDocument m_document;
        private readonly List<FontImpl> m_fonts = new List<FontImpl>();

        public FontsManager(IDocument document)
        {
            m_document = document;
        }

        public IEnumerable<FontImpl> GetFonts()
        {
            return m_fonts;
        }
    }
}
