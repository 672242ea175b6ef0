using System;
using System.Collections.Generic;
using System.Security.Cryptography;

using BitMiracle.Quaralix.Pdf.Internal.Fonts;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    internal partial class PdfDocumentImpl
    {
        private readonly Dictionary<string, CreatedFont> m_createdFonts = new Dictionary<string, CreatedFont>();

        /// <summary>
        /// The font added before for the same family and style, or null.
        /// </summary>
        public CreatedFont FindCreatedFont(string familyName, bool bold, bool italic, bool underline, bool strikeout)
        {
            CreatedFont font;
            m_createdFonts.TryGetValue(getFamilyKey(familyName, bold, italic, underline, strikeout), out font);
            return font;
        }

        /// <summary>
        /// Adds a TrueType or OpenType font from its data (the first face of a collection). The
        /// same data (with the same underline and strikeout flags) gives the font added before.
        /// </summary>
        /// <param name="familyName">The family name the data was found by, or null.</param>
        public CreatedFont AddTrueTypeFont(byte[] data, string familyName, bool bold, bool italic, bool underline, bool strikeout)
        {
            string key;
            using (SHA1 sha = SHA1.Create())
                key = "data:" + Convert.ToBase64String(sha.ComputeHash(data)) + getFlags(underline, strikeout);

            CreatedFont font;
            if (!m_createdFonts.TryGetValue(key, out font))
            {
                font = new TrueTypeCreatedFont(this, TrueTypeFont.Load(data));
                font.Underline = underline;
                font.Strikeout = strikeout;
                m_createdFonts.Add(key, font);
                GetFontsManager().AddFont(font);
            }

            if (familyName != null)
                m_createdFonts[getFamilyKey(familyName, bold, italic, underline, strikeout)] = font;

            return font;
        }

        /// <summary>
        /// Adds one of the standard 14 fonts; adding it again gives the same font.
        /// </summary>
        public CreatedFont AddBuiltInFont(PdfBuiltInFont builtInFont)
        {
            string key = "builtin:" + builtInFont;
            CreatedFont font;
            if (!m_createdFonts.TryGetValue(key, out font))
            {
                font = new BuiltInFont(this, builtInFont);
                m_createdFonts.Add(key, font);
                GetFontsManager().AddFont(font);
            }

            return font;
        }

        /// <summary>
        /// Writes the dictionaries, widths, font programs and ToUnicode maps of the fonts added
        /// to the document, with the glyphs used so far.
        /// </summary>
        partial void prepareFontsToSave()
        {
            foreach (FontImpl font in GetFontsManager().GetFonts())
            {
                CreatedFont created = font as CreatedFont;
                if (created != null)
                    created.WriteObjects();
            }
        }

        private static string getFamilyKey(string familyName, bool bold, bool italic, bool underline, bool strikeout)
        {
            return "family:" + familyName.ToLowerInvariant() + (bold ? "|b" : "|") + (italic ? "i" : "") + getFlags(underline, strikeout);
        }

        private static string getFlags(bool underline, bool strikeout)
        {
            return (underline ? "|u" : "|") + (strikeout ? "s" : "");
        }
    }
}
