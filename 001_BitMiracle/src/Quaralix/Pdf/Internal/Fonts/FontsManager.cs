using System.Collections.Generic;

using BitMiracle.Quaralix.Pdf.Internal.Enumeration;
using BitMiracle.Quaralix.Pdf.Internal.Encodings;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
    /// <summary>
    /// Keeps the fonts of a document.
    /// </summary>
    internal partial class FontsManager
    {
        private readonly IDocument m_document;
        private readonly List<FontImpl> m_fonts = new List<FontImpl>();
        private readonly CharacterEncodingManager m_encodingsManager = new CharacterEncodingManager();

        public FontsManager(IDocument document)
        {
            m_document = document;
        }

        /// <summary>
        /// The encodings of the document's fonts.
        /// </summary>
        public CharacterEncodingManager EncodingsManager
        {
            get { return m_encodingsManager; }
        }

        public IEnumerable<FontImpl> GetFonts()
        {
            return m_fonts;
        }

        /// <summary>
        /// The font that the font dictionary belongs to, or null when no known font has it.
        /// </summary>
        public FontImpl GetFontBy(PdfDictionaryImpl fontDictionary)
        {
            if (fontDictionary == null)
                return null;

            CreatedFont added = getAddedFont(fontDictionary);
            if (added != null)
                return added;

            foreach (FontImpl font in m_fonts)
            {
                if (font.GetFontDictionary(fontDictionary) != null)
                    return font;
            }

            return null;
        }

        /// <summary>
        /// The font added to the document whose own dictionary this is (it stays empty until a
        /// save), or null.
        /// </summary>
        private CreatedFont getAddedFont(PdfDictionaryImpl fontDictionary)
        {
            foreach (FontImpl font in m_fonts)
            {
                CreatedFont created = font as CreatedFont;
                if (created != null && created.IsOwnDictionary(fontDictionary))
                    return created;
            }

            return null;
        }

        /// <summary>
        /// Registers the font; a font registered already is not added again.
        /// </summary>
        public void AddFont(FontImpl font)
        {
            if (!m_fonts.Contains(font))
                m_fonts.Add(font);
        }

        /// <summary>
        /// The font of a font dictionary read from the document; a dictionary met for the first
        /// time becomes a new registered font.
        /// </summary>
        public FontImpl AddFont(PdfDictionaryImpl fontDictionary)
        {
            FontImpl font = GetFontBy(fontDictionary);
            if (font == null)
            {
                font = new ParsedFont(m_document, m_encodingsManager, fontDictionary);
                m_fonts.Add(font);
            }

            return font;
        }

        /// <summary>
        /// The fonts that the pages, the forms they draw and the appearances of their
        /// annotations use, once each, in the order they are met.
        /// </summary>
        public List<FontImpl> GetUsedFonts()
        {
            List<FontImpl> used = new List<FontImpl>();
            FontEnumerator.EnumerateFonts(m_document, delegate(PdfDictionaryImpl fonts, PdfDictionaryImpl fontDictionary)
            {
                FontImpl font = AddFont(fontDictionary);
                if (!used.Contains(font))
                    used.Add(font);
            });

            return used;
        }

        /// <summary>
        /// Merges equal fonts: each font resource that names a font equal to one met before (the
        /// same dictionaries and the same font program bytes) is pointed at that one. The fonts
        /// left without users are dropped from this manager; their objects go at save with the
        /// other unused objects.
        /// </summary>
        public void ReplaceDuplicateFonts()
        {
            List<KeyValuePair<PdfDictionaryImpl, PdfDictionaryImpl>> uses = new List<KeyValuePair<PdfDictionaryImpl, PdfDictionaryImpl>>();
            FontEnumerator.EnumerateFonts(m_document, delegate(PdfDictionaryImpl fonts, PdfDictionaryImpl fontDictionary)
            {
                uses.Add(new KeyValuePair<PdfDictionaryImpl, PdfDictionaryImpl>(fonts, fontDictionary));
            });

            FontComparer comparer = new FontComparer(m_document);
            Dictionary<int, List<PdfDictionaryImpl>> byHash = new Dictionary<int, List<PdfDictionaryImpl>>();
            Dictionary<PdfDictionaryImpl, PdfDictionaryImpl> replacements = new Dictionary<PdfDictionaryImpl, PdfDictionaryImpl>();
            foreach (KeyValuePair<PdfDictionaryImpl, PdfDictionaryImpl> use in uses)
            {
                PdfDictionaryImpl font = use.Value;
                // Direct font dictionaries cannot be shared by reference; each added font is
                // another font, whatever its dictionary holds so far.
                if (!font.Indirect || replacements.ContainsKey(font) || getAddedFont(font) != null)
                    continue;

                int hash = comparer.CalculateHashCode(font);
                List<PdfDictionaryImpl> candidates;
                if (!byHash.TryGetValue(hash, out candidates))
                {
                    candidates = new List<PdfDictionaryImpl>();
                    byHash.Add(hash, candidates);
                }

                PdfDictionaryImpl original = null;
                foreach (PdfDictionaryImpl candidate in candidates)
                {
                    if (candidate == font)
                    {
                        original = candidate;
                        break;
                    }

                    if (comparer.AreEqual(candidate, font))
                    {
                        original = candidate;
                        replacements[font] = candidate;
                        break;
                    }
                }

                if (original == null)
                    candidates.Add(font);
            }

            if (replacements.Count == 0)
                return;

            foreach (KeyValuePair<PdfDictionaryImpl, PdfDictionaryImpl> use in uses)
            {
                PdfDictionaryImpl replacement;
                if (!replacements.TryGetValue(use.Value, out replacement))
                    continue;

                PdfDictionaryImpl fonts = use.Key;
                foreach (string key in new List<string>(fonts.Keys))
                {
                    if (m_document.GetDirectObject(fonts[key]) == use.Value)
                        fonts.Add(key, replacement);
                }
            }

            foreach (PdfDictionaryImpl duplicate in replacements.Keys)
            {
                FontImpl font = GetFontBy(duplicate);
                if (font != null)
                    m_fonts.Remove(font);
            }
        }
    }
}
