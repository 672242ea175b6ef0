using System;

using BitMiracle.Quaralix.Pdf.Internal.Fonts;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// A font of a PDF document.
    /// </summary>
    public sealed partial class PdfFont
    {
        private readonly FontImpl m_font;

        internal PdfFont(FontImpl font)
        {
            if (font == null)
                throw new ArgumentNullException(nameof(font));

            m_font = font;
        }

        internal FontImpl Impl
        {
            get { return m_font; }
        }

        /// <summary>
        /// The name of the font (its base font name without a subset tag such as "ABCDEF+").
        /// </summary>
        public string Name
        {
            get { return m_font.Name; }
        }

        /// <summary>
        /// Removes the embedded font program from the document. Viewers then use an installed
        /// font with the same name.
        /// </summary>
        public void Unembed()
        {
            m_font.Unembed();
        }
    }
}
