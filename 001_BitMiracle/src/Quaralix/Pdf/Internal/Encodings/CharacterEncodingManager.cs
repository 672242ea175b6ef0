using System.Collections.Generic;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Encodings
{
    /// <summary>
    /// Keeps the character encodings used by the fonts of a document.
    /// </summary>
    internal partial class CharacterEncodingManager
    {
        private readonly Dictionary<string, CharacterEncoding> m_encodings = new Dictionary<string, CharacterEncoding>();

        /// <summary>
        /// The predefined encoding with the name, or null for a name that is not one.
        /// </summary>
        public CharacterEncoding GetEncoding(string name)
        {
            if (name == null)
                return null;

            CharacterEncoding encoding;
            if (!m_encodings.TryGetValue(name, out encoding))
            {
                if (!CharacterEncoding.IsKnown(name))
                    return null;

                encoding = new CharacterEncoding(name);
                m_encodings.Add(name, encoding);
            }

            return encoding;
        }

        /// <summary>
        /// The encoding of a simple font: the /Encoding entry (a name, or a dictionary with
        /// /BaseEncoding and /Differences) over the font's own encoding
        /// <paramref name="builtInName"/>.
        /// </summary>
        public CharacterEncoding GetFontEncoding(ICore provider, PdfObjectImpl encodingEntry, string builtInName)
        {
            PdfObjectImpl entry = provider.GetDirectObject(encodingEntry);
            CharacterEncoding builtIn = GetEncoding(builtInName);
            if (entry == null)
                return builtIn;

            if (entry.IsName)
                return GetEncoding(((PdfNameImpl)entry).Value) ?? builtIn;

            PdfDictionaryImpl dictionary = entry as PdfDictionaryImpl;
            if (dictionary == null)
                return builtIn;

            CharacterEncoding baseEncoding = GetEncoding(dictionary.GetNameValue("BaseEncoding", provider)) ?? builtIn;
            PdfArrayImpl differences = dictionary.GetArray("Differences", provider);
            if (differences == null)
                return baseEncoding;

            if (baseEncoding == null)
                baseEncoding = GetEncoding("StandardEncoding");

            return new CharacterEncoding(baseEncoding, differences, provider);
        }
    }
}
