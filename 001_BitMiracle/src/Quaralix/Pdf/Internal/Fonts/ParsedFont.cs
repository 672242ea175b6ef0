/*
 * Wraps a font dictionary read from an existing PDF as a FontImpl. The public constructor checks
 * /Type, keeps the raw dictionary and parses its /Subtype. The typed FontDictionary is built on
 * the first GetMainDictionary call, which picks its class by subtype and then drops the raw
 * reference. A copy for another document takes a copy of the original's main dictionary at once,
 * so it never takes that lazy path.
 */
using System;

using BitMiracle.Quaralix.Pdf.Internal.Encodings;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
    internal class ParsedFont : FontImpl
    {
        private static readonly LogWrapper Log = new LogWrapper("ParsedFont");

        /// <summary>
        /// Set only by the public constructor; createFontDictionary uses it to choose the
        /// dictionary class.
        /// </summary>
        private readonly FontDictionarySubtype m_subtype;
        private FontDictionary m_fontDictionary;
        /// <summary>
        /// The raw dictionary, kept only until the typed dictionary is built and then set to null.
        /// </summary>
        private PdfDictionaryImpl m_fontObject;

        public ParsedFont(IDocument document, CharacterEncodingManager encodingsManager, PdfDictionaryImpl fontDictionary)
            : base(document, encodingsManager)
        {
            if (fontDictionary == null)
                throw new ArgumentNullException("fontDictionary");

            PdfNameImpl typeValue = document.GetName((PdfObjectImpl)fontDictionary["Type"]);
            // A missing or wrong /Type only logs a warning, and the font is still accepted.
            if (typeValue == null || typeValue.Value != "Font")
                Log.Warn(fontDictionary, "Must contain /Type /Font entry");

            m_fontObject = fontDictionary;
            m_subtype = FontDictionary.ParseSubtype(document, fontDictionary);
        }

        private ParsedFont(IDocument newDocument, ParsedFont originalFont, CopiedIndirectObjects copiedObjects)
            : base(newDocument, originalFont)
        {
            // Copying needs the typed dictionary, so this call may first build it on the original
            // font.
            m_fontDictionary = originalFont.GetMainDictionary().Copy(newDocument, this, copiedObjects);
        }

        public override bool BuiltIn
        {
            get { return false; }
        }

        public override FontDictionary GetMainDictionary()
        {
            if (m_fontDictionary == null)
            {
                m_fontDictionary = createFontDictionary();
                // From here on, lookups by the raw dictionary match through
                // m_fontDictionary.Dictionary instead.
                m_fontObject = null;
            }

            return m_fontDictionary;
        }

        public override FontImpl CopyTo(IDocument newDocument, CopiedIndirectObjects copiedObjects)
        {
            return new ParsedFont(newDocument, this, copiedObjects);
        }

        public override bool IsEmbeddable()
        {
            return true;
        }

        public override FontDictionary GetFontDictionary(PdfDictionaryImpl fontDictionary)
        {
            if (fontDictionary == null)
                return null;

            // Before the first build, the raw object matches here, and the match builds the typed
            // dictionary.
            if (m_fontObject != null && m_fontObject == fontDictionary)
                return GetMainDictionary();

            if (m_fontDictionary != null && m_fontDictionary.Dictionary == fontDictionary)
                return m_fontDictionary;

            // Null means the dictionary belongs to some other font.
            return null;
        }

        internal override double GetTextWidth(string text)
        {
            // Each character is measured separately, as a character code of the font.
            double width = 0;
            // Widths add up per UTF-16 unit: "AB" gives the width of code 65 plus the width of
            // code 66.
            for (int i = 0; i < text.Length; i++)
                width += GetMainDictionary().GetCharWidth(text[i]);

            return width;
        }

        private FontDictionary createFontDictionary()
        {
            switch (m_subtype)
            {
                case FontDictionarySubtype.TrueType:
                    return new TrueTypeFontDictionary(m_document, this, m_fontObject);
                case FontDictionarySubtype.Type1:
                case FontDictionarySubtype.MMType1:
                    return new Type1FontDictionary(m_document, this, m_fontObject);
                case FontDictionarySubtype.Type0:
                    return new Type0FontDictionary(m_document, this, m_fontObject);
                case FontDictionarySubtype.Type3:
                    return new Type3FontDictionary(m_document, this, m_fontObject);

                // Any other subtype makes the first GetMainDictionary call throw, so the failure
                // shows at first use, not at construction.
                default:
                    throw new UnsupportedFontException("Unsupported or invalid font.");
            }
        }
    }
}
