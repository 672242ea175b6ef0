using System;

using BitMiracle.Quaralix.Pdf.Internal.Encodings;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Pdf.Internal.Text;

namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
    /// <summary>
    /// The description of a font dictionary: its kind, name, descriptor, widths and the mapping
    /// of the codes of shown strings to glyphs and Unicode text.
    /// </summary>
    internal abstract partial class FontDictionary
    {
        private static readonly LogWrapper Log = new LogWrapper("FontDictionary");

        protected readonly ICore m_provider;
        protected readonly FontImpl m_owner;
        private readonly PdfDictionaryImpl m_dictionary;

        private FontDescriptor m_descriptor;
        private ToUnicodeStream m_toUnicode;
        private bool m_toUnicodeParsed;
        private CharacterEncoding m_encoding;
        private bool m_encodingRead;

        protected FontDictionary(ICore provider, FontImpl owner, PdfDictionaryImpl fontDictionary)
        {
            if (fontDictionary == null)
                throw new ArgumentNullException("fontDictionary");

            m_provider = provider;
            m_owner = owner;
            m_dictionary = fontDictionary;
        }

        protected FontDictionary(ICore provider, FontImpl owner, FontDictionary originalFont, CopiedIndirectObjects copiedObjects)
        {
            m_provider = provider;
            m_owner = owner;
            m_dictionary = copiedObjects.GetOrCopy(originalFont.Dictionary);
        }

        /// <summary>
        /// A new font dictionary /Type /Font /Subtype <paramref name="subtype"/>, registered in the
        /// document.
        /// </summary>
        protected FontDictionary(ICore provider, FontImpl owner, string subtype)
        {
            m_provider = provider;
            m_owner = owner;
            m_dictionary = new PdfDictionaryImpl();
            m_dictionary.AddName("Type", "Font");
            m_dictionary.AddName("Subtype", subtype);
            provider.Register(m_dictionary);
        }

        public PdfDictionaryImpl Dictionary
        {
            get { return m_dictionary; }
        }

        public FontDictionarySubtype Format
        {
            get { return ParseSubtype(m_provider, m_dictionary); }
        }

        /// <summary>
        /// The /BaseFont name as written, with a subset tag if it has one; empty when missing.
        /// </summary>
        public string BaseFont
        {
            get { return m_dictionary.GetNameValue("BaseFont", m_provider) ?? string.Empty; }
        }

        /// <summary>
        /// The descriptor of the font (for a Type 0 font, that of its descendant font).
        /// </summary>
        public virtual FontDescriptor FontDescriptor
        {
            get
            {
                if (m_descriptor == null)
                    m_descriptor = new FontDescriptor(m_provider, m_dictionary.GetDictionary("FontDescriptor", m_provider), BaseFont);

                return m_descriptor;
            }
        }

        /// <summary>
        /// The font's /ToUnicode mapping, or null when it has none (or it cannot be read).
        /// </summary>
        public ToUnicodeStream ToUnicode
        {
            get
            {
                if (!m_toUnicodeParsed)
                {
                    m_toUnicodeParsed = true;
                    PdfStreamImpl stream = m_dictionary.GetStream("ToUnicode", m_provider);
                    if (stream != null)
                    {
                        try
                        {
                            m_toUnicode = ToUnicodeStream.Parse(stream.GetDecodedStream(m_provider));
                        }
                        catch (PdfException e)
                        {
                            Log.Error(m_dictionary, "Failed to read /ToUnicode", e);
                        }
                    }
                }

                return m_toUnicode;
            }
        }

        /// <summary>
        /// The encoding of a simple font, read once: the /Encoding entry over the encoding named
        /// by <see cref="builtInEncodingName"/>.
        /// </summary>
        internal CharacterEncoding FontEncoding
        {
            get
            {
                if (!m_encodingRead)
                {
                    m_encodingRead = true;
                    m_encoding = m_owner.Document.GetEncodingsManager().GetFontEncoding(m_provider, m_dictionary["Encoding"], builtInEncodingName());
                }

                return m_encoding;
            }
        }

        /// <summary>
        /// The encoding that the /Encoding entry builds on; null for none (the font's own codes).
        /// </summary>
        protected virtual string builtInEncodingName()
        {
            return null;
        }

        /// <summary>
        /// True for a Type 0 font that writes vertically (its CMap ends in -V).
        /// </summary>
        public virtual bool IsVertical
        {
            get { return false; }
        }

        /// <summary>
        /// The width of the glyph for a character code (a CID for Type 0 fonts), in thousandths
        /// of the font size.
        /// </summary>
        public abstract int GetCharWidth(char ch);

        /// <summary>
        /// The glyphs of a string shown in this font: per character code, its bytes, glyph,
        /// width and Unicode text.
        /// </summary>
        public abstract TextChunk PdfStringToText(PdfStringImpl pdftext);

        public abstract PdfStringImpl TextToPdfString(string text);

        public abstract FontDictionary Copy(IDocument newDocument, FontImpl owner, CopiedIndirectObjects copiedObjects);

        /// <summary>
        /// Drops the embedded font program (FontFile, FontFile2, FontFile3) from the descriptor.
        /// </summary>
        public virtual void Unembed()
        {
            FontDescriptor.Unembed();
        }

        public static FontDictionarySubtype ParseSubtype(ICore provider, PdfDictionaryImpl fontDictionary)
        {
            string subtype = fontDictionary.GetNameValue("Subtype", provider);
            switch (subtype)
            {
                case "Type0":
                    return FontDictionarySubtype.Type0;
                case "Type1":
                    return FontDictionarySubtype.Type1;
                case "MMType1":
                    return FontDictionarySubtype.MMType1;
                case "Type3":
                    return FontDictionarySubtype.Type3;
                case "TrueType":
                    return FontDictionarySubtype.TrueType;
                case "CIDFontType0":
                    return FontDictionarySubtype.CIDFontType0;
                case "CIDFontType2":
                    return FontDictionarySubtype.CIDFontType2;
                default:
                    return FontDictionarySubtype.Unknown;
            }
        }
    }
}
