using BitMiracle.FreeType.Classic;
using BitMiracle.Quaralix.Pdf.Internal.Encodings;
using BitMiracle.Quaralix.Pdf.Internal.Fonts.Simple;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
    /// <summary>
    /// A simple TrueType font dictionary (/Subtype /TrueType).
    /// </summary>
    internal partial class TrueTypeFontDictionary : SimpleFontDictionary
    {
        public TrueTypeFontDictionary(ICore provider, ParsedFont owner, PdfDictionaryImpl fontDictionary)
            : base(provider, owner, fontDictionary)
        {
        }

        protected TrueTypeFontDictionary(ICore provider, FontImpl owner, TrueTypeFontDictionary originalFont, CopiedIndirectObjects copiedObjects)
            : base(provider, owner, originalFont, copiedObjects)
        {
        }

        /// <summary>
        /// The encoding: the /Encoding entry; without one, StandardEncoding for a nonsymbolic
        /// font and none (the font's own codes) for a symbolic one.
        /// </summary>
        internal override ICharacterEncoding Encoding
        {
            get { return FontEncoding; }
        }

        protected override string builtInEncodingName()
        {
            return Dictionary["Encoding"] == null && (FontDescriptor.Flags & FontDescriptor.SymbolicFlag) != 0 ? null : "StandardEncoding";
        }

        /// <summary>
        /// The glyph of a code: through the Unicode value of the encoding's glyph name in a
        /// (3,1) cmap, or the glyph name in the font's post table; else the code itself in a
        /// (3,0) cmap (also at 0xF000 + code) or a (1,0) cmap.
        /// </summary>
        internal override Glyph GetGlyph(byte code)
        {
            FT_Face face = Face;
            CharacterEncoding encoding = FontEncoding;
            string name = encoding != null ? encoding.GetGlyphName(code) : null;

            if (name != null && selectCharMap(face, 3, 1))
            {
                string unicode = GlyphNames.ToUnicode(name);
                if (unicode != null && unicode.Length == 1)
                {
                    int index = FT_Face.FT_Get_Char_Index(face, unicode[0]);
                    if (index != 0)
                        return new Glyph(index);
                }
            }

            if (name != null)
            {
                int index = FT_Face.FT_Get_Name_Index(face, name);
                if (index != 0)
                    return new Glyph(index);
            }

            if (selectCharMap(face, 3, 0))
            {
                foreach (int offset in new int[] { 0, 0xF000, 0xF100, 0xF200 })
                {
                    int index = FT_Face.FT_Get_Char_Index(face, offset + code);
                    if (index != 0)
                        return new Glyph(index);
                }
            }

            if (selectCharMap(face, 1, 0))
                return new Glyph(FT_Face.FT_Get_Char_Index(face, code));

            if (selectCharMap(face, 3, 1))
                return new Glyph(FT_Face.FT_Get_Char_Index(face, code));

            return new Glyph(0);
        }

        public override FontDictionary Copy(IDocument newDocument, FontImpl owner, CopiedIndirectObjects copiedObjects)
        {
            return new TrueTypeFontDictionary(newDocument, owner, this, copiedObjects);
        }

        private static bool selectCharMap(FT_Face face, int platform, int encoding)
        {
            foreach (FT_CharMap charMap in face.CharMaps)
            {
                if (charMap.PlatformID == platform && charMap.EncodingID == encoding)
                    return FT_Face.FT_Set_Charmap(face, charMap) == 0;
            }

            return false;
        }
    }
}
