using System;
using System.Collections.Generic;

using BitMiracle.Quaralix.Pdf.Internal.Encodings;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
    /// <summary>
    /// A font added to the document by the library (not read from the file). Such a font can
    /// be embedded later, when the document is saved as PDF/A.
    /// </summary>
    /// <remarks>
    /// The font dictionary is made when text in the font is first put on a page or form; its
    /// entries (and the objects it refers to) are written by <see cref="WriteObjects"/> when the
    /// document is saved, so that a subset holds every glyph used until then.
    /// </remarks>
    internal abstract partial class CreatedFont : FontImpl
    {
        private PdfDictionaryImpl m_fontDictionary;
        private FontDictionary m_writtenDictionary;

        private PdfFontEmbedStyle m_embedStyle = PdfFontEmbedStyle.FullFont;

        protected CreatedFont(IDocument document)
            : base(document, (CharacterEncodingManager)null)
        {
        }

        /// <summary>
        /// How the font program is stored when the document is saved.
        /// </summary>
        public PdfFontEmbedStyle EmbedStyle
        {
            get { return m_embedStyle; }
        }

        /// <summary>
        /// True when text in the font is to be underlined (as asked when the font was added).
        /// </summary>
        public bool Underline { get; set; }

        /// <summary>
        /// True when text in the font is to be struck out (as asked when the font was added).
        /// </summary>
        public bool Strikeout { get; set; }

        /// <summary>
        /// Embeds the whole font program.
        /// </summary>
        public virtual void Embed()
        {
            m_embedStyle = PdfFontEmbedStyle.FullFont;
        }

        /// <summary>
        /// Embeds a subset of the font program with the glyphs used only.
        /// </summary>
        public virtual void RemoveUnusedGlyphs()
        {
            m_embedStyle = PdfFontEmbedStyle.UsedGlyphsOnly;
        }

        /// <summary>
        /// Writes the font without its program; a viewer uses an installed font of the same name.
        /// </summary>
        public override void Unembed()
        {
            m_embedStyle = PdfFontEmbedStyle.DoNotEmbed;
        }

        /// <summary>
        /// A created font has no parsed description.
        /// </summary>
        public override FontDictionary GetMainDictionary()
        {
            return null;
        }

        /// <summary>
        /// The description of the font's own dictionary as the last save wrote it (the page
        /// painter reads it); null for any other dictionary.
        /// </summary>
        public override FontDictionary GetFontDictionary(PdfDictionaryImpl fontDictionary)
        {
            if (!IsOwnDictionary(fontDictionary))
                return null;

            if (m_writtenDictionary == null)
                m_writtenDictionary = new ParsedFont(m_document, m_document.GetEncodingsManager(), m_fontDictionary).GetMainDictionary();

            return m_writtenDictionary;
        }

        /// <summary>
        /// True for the font dictionary that pages and forms use for this font, filled or not.
        /// </summary>
        public bool IsOwnDictionary(PdfDictionaryImpl fontDictionary)
        {
            return fontDictionary != null && fontDictionary == m_fontDictionary;
        }

        public override FontImpl CopyTo(IDocument newDocument, CopiedIndirectObjects copiedObjects)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The font's ascent above the baseline in glyph space (thousandths of the font size).
        /// </summary>
        public abstract double Ascent { get; }

        /// <summary>
        /// The font's descent in glyph space, negative below the baseline.
        /// </summary>
        public abstract double Descent { get; }

        /// <summary>
        /// The box that holds every glyph of the font, in glyph space.
        /// </summary>
        public abstract PdfBox BBox { get; }

        /// <summary>
        /// The underline position (negative below the baseline) and thickness in glyph space;
        /// false when the font does not give them.
        /// </summary>
        public abstract bool GetUnderlineMetrics(out double position, out double thickness);

        /// <summary>
        /// The strikeout position and thickness in glyph space; false when the font does not give
        /// them.
        /// </summary>
        public abstract bool GetStrikeoutMetrics(out double position, out double thickness);

        internal override PdfObjectImpl GetResourceObject()
        {
            if (m_fontDictionary == null)
            {
                m_fontDictionary = new PdfDictionaryImpl();
                m_fontDictionary.AddName(KnownNames.Type, "Font");
                m_document.Register(m_fontDictionary);
            }

            return m_fontDictionary;
        }

        /// <summary>
        /// The width of the text in thousandths of the font size: the widths of its characters
        /// summed; a character without a glyph counts with the width of the missing glyph.
        /// </summary>
        internal override double GetTextWidth(string text)
        {
            double width = 0;
            foreach (int codePoint in GetCodePoints(text))
                width += GetCharWidth(codePoint);

            return width;
        }

        /// <summary>
        /// The width of the character's glyph in thousandths of the font size.
        /// </summary>
        internal abstract double GetCharWidth(int codePoint);

        /// <summary>
        /// Fills the font dictionary (and writes the objects it refers to) for saving. Does
        /// nothing while no text in the font is on a page or form.
        /// </summary>
        public void WriteObjects()
        {
            if (m_fontDictionary != null)
                writeObjects(m_fontDictionary);

            m_writtenDictionary = null;
        }

        protected abstract void writeObjects(PdfDictionaryImpl fontDictionary);

        /// <summary>
        /// The Unicode code points of the text; a surrogate pair gives one code point.
        /// </summary>
        internal static IEnumerable<int> GetCodePoints(string text)
        {
            if (text == null)
                yield break;

            for (int i = 0; i < text.Length; i++)
            {
                if (char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    yield return char.ConvertToUtf32(text[i], text[i + 1]);
                    i++;
                }
                else
                {
                    yield return text[i];
                }
            }
        }

        /// <summary>
        /// Sets the stream's data (written compressed as the save options say).
        /// </summary>
        protected PdfStreamImpl setStreamData(PdfStreamImpl stream, byte[] data)
        {
            if (stream == null)
            {
                stream = PdfStreamImpl.FromStream(m_document.CreateStream(data));
                m_document.Register(stream);
            }
            else
            {
                stream.SetStream(m_document, m_document.CreateStream(data), (PdfObjectImpl)null);
            }

            return stream;
        }
    }
}
