using System;

using BitMiracle.Quaralix.Pdf.Internal.Fonts;

namespace BitMiracle.Quaralix.Pdf
{
    public sealed partial class PdfFont
    {
        private string m_id;

        /// <summary>
        /// A string that identifies the font among the fonts of all documents.
        /// </summary>
        public string Id
        {
            get
            {
                if (m_id == null)
                    m_id = Guid.NewGuid().ToString("N");

                return m_id;
            }
        }

        /// <summary>
        /// Identifies the document the font belongs to (equal to the document's).
        /// </summary>
        internal string DocumentId
        {
            get { return m_font.Document.Id; }
        }

        /// <summary>
        /// The ascent of the font above the baseline, in glyph space (see
        /// <see cref="TransformationMatrix"/>).
        /// </summary>
        public double Ascent
        {
            get
            {
                CreatedFont created = m_font as CreatedFont;
                if (created != null)
                    return created.Ascent;

                return m_font.GetMainDictionary().FontDescriptor.Ascent;
            }
        }

        /// <summary>
        /// The descent of the font, in glyph space; negative below the baseline.
        /// </summary>
        public double Descent
        {
            get
            {
                CreatedFont created = m_font as CreatedFont;
                if (created != null)
                    return created.Descent;

                return m_font.GetMainDictionary().FontDescriptor.Descent;
            }
        }

        /// <summary>
        /// The distance in glyph space from the top of a line of text in this font to its
        /// baseline. Text drawn at a text position has its baseline this far below the position.
        /// </summary>
        public double TopSideBearing
        {
            get { return Ascent; }
        }

        /// <summary>
        /// The matrix from glyph space to text space: glyph space has 1000 units per text space
        /// unit.
        /// </summary>
        public PdfMatrix TransformationMatrix
        {
            get { return new PdfMatrix(0.001, 0, 0, 0.001, 0, 0); }
        }

        /// <summary>
        /// True for the standard 14 fonts, which every PDF viewer has.
        /// </summary>
        public bool IsBuiltIn()
        {
            return m_font.BuiltIn;
        }

        /// <summary>
        /// Embeds the whole font program when the document is saved. This is the default for a
        /// font added to the document. A built-in font has no program to embed.
        /// </summary>
        public void Embed()
        {
            CreatedFont created = m_font as CreatedFont;
            if (created != null)
                created.Embed();
        }

        /// <summary>
        /// Embeds only the glyphs used in the document when it is saved (a font subset).
        /// </summary>
        public void RemoveUnusedGlyphs()
        {
            CreatedFont created = m_font as CreatedFont;
            if (created != null)
                created.RemoveUnusedGlyphs();
        }
    }
}
