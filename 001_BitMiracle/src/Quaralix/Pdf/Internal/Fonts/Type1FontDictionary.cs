using BitMiracle.FreeType.Classic;
using BitMiracle.Quaralix.Pdf.Internal.Encodings;
using BitMiracle.Quaralix.Pdf.Internal.Fonts.Simple;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
    /// <summary>
    /// A Type 1 font dictionary (/Subtype /Type1 or /MMType1), with an embedded program or
    /// one of the standard 14 fonts.
    /// </summary>
    internal partial class Type1FontDictionary : SimpleFontDictionary
    {
        public Type1FontDictionary(ICore provider, ParsedFont owner, PdfDictionaryImpl fontDictionary)
            : base(provider, owner, fontDictionary)
        {
        }

        protected Type1FontDictionary(ICore provider, FontImpl owner, Type1FontDictionary originalFont, CopiedIndirectObjects copiedObjects)
            : base(provider, owner, originalFont, copiedObjects)
        {
        }

        /// <summary>
        /// The encoding: the /Encoding entry over the font's own encoding (that of Symbol or
        /// ZapfDingbats for those fonts, StandardEncoding for the others).
        /// </summary>
        internal override ICharacterEncoding Encoding
        {
            get { return FontEncoding; }
        }

        /// <summary>
        /// The glyph of a code. A font whose encoding builds on the font program's own one (no
        /// /Encoding, or no /BaseEncoding in it) selects the glyphs of an embedded program through
        /// that encoding, except for the codes of /Differences; other codes select the glyph that
        /// the encoding names.
        /// </summary>
        internal override Glyph GetGlyph(byte code)
        {
            FT_Face face = Face;
            CharacterEncoding encoding = FontEncoding;
            string name = encoding.GetGlyphName(code);
            if (usesProgramEncoding() && !encoding.IsDifference(code) && FontDescriptor.IsEmbedded)
            {
                if (FT_Face.FT_Select_Charmap(face, FT_Encoding.FT_ENCODING_ADOBE_CUSTOM) == 0
                    || FT_Face.FT_Select_Charmap(face, FT_Encoding.FT_ENCODING_ADOBE_STANDARD) == 0
                    || FT_Face.FT_Select_Charmap(face, FT_Encoding.FT_ENCODING_ADOBE_EXPERT) == 0
                    || FT_Face.FT_Select_Charmap(face, FT_Encoding.FT_ENCODING_ADOBE_LATIN_1) == 0)
                {
                    int index = FT_Face.FT_Get_Char_Index(face, code);
                    if (index != 0 || name == null)
                        return new Glyph(index);
                }
            }

            if (name != null)
            {
                // A substitute program may lack the name (Liberation has no "space"), but its
                // Unicode cmap still has the character.
                int index = FT_Face.FT_Get_Name_Index(face, name);
                string unicode = index == 0 ? GlyphNames.ToUnicode(name) : null;
                if (unicode != null && unicode.Length == 1 && FT_Face.FT_Select_Charmap(face, FT_Encoding.FT_ENCODING_UNICODE) == 0)
                    index = FT_Face.FT_Get_Char_Index(face, unicode[0]);

                return new Glyph(name, index);
            }

            return new Glyph(".notdef", 0);
        }

        public override FontDictionary Copy(IDocument newDocument, FontImpl owner, CopiedIndirectObjects copiedObjects)
        {
            return new Type1FontDictionary(newDocument, owner, this, copiedObjects);
        }

        private bool usesProgramEncoding()
        {
            PdfObjectImpl entry = m_provider.GetDirectObject(Dictionary["Encoding"]);
            if (entry == null)
                return true;

            PdfDictionaryImpl dictionary = entry as PdfDictionaryImpl;
            return dictionary != null && dictionary["BaseEncoding"] == null;
        }

        protected override string builtInEncodingName()
        {
            string name = FontImpl.RemoveSubsetTag(BaseFont);
            if (name == "Symbol")
                return "Symbol";

            if (name == "ZapfDingbats")
                return "ZapfDingbats";

            return "StandardEncoding";
        }
    }
}
