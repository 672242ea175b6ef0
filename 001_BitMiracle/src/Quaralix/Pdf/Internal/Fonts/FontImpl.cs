using System;

using BitMiracle.Quaralix.Pdf.Internal.Encodings;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
    /// <summary>
    /// A font of a document: parsed from the file, or created by the library.
    /// </summary>
    internal abstract partial class FontImpl
    {
        protected readonly IDocument m_document;
        protected readonly CharacterEncodingManager m_encodingsManager;

        private PdfFont m_public;

        protected FontImpl(IDocument document, CharacterEncodingManager encodingsManager)
        {
            if (document == null)
                throw new ArgumentNullException("document");

            m_document = document;
            m_encodingsManager = encodingsManager;
        }

        /// <summary>
        /// The copy of <paramref name="originalFont"/> in <paramref name="newDocument"/>.
        /// </summary>
        protected FontImpl(IDocument newDocument, FontImpl originalFont)
            : this(newDocument, newDocument.GetEncodingsManager())
        {
        }

        public IDocument Document
        {
            get { return m_document; }
        }

        public PdfFont Public
        {
            get
            {
                if (m_public == null)
                    m_public = new PdfFont(this);

                return m_public;
            }
        }

        /// <summary>
        /// True for the standard 14 fonts, which every viewer has.
        /// </summary>
        public abstract bool BuiltIn
        {
            get;
        }

        /// <summary>
        /// The name of the font: its /BaseFont without a subset tag ("ABCDEF+").
        /// </summary>
        public virtual string Name
        {
            get { return RemoveSubsetTag(GetMainDictionary().BaseFont); }
        }

        /// <summary>
        /// The description of the font's main (top-level) dictionary.
        /// </summary>
        public abstract FontDictionary GetMainDictionary();

        /// <summary>
        /// The description of the given font dictionary when it belongs to this font; otherwise
        /// null.
        /// </summary>
        public abstract FontDictionary GetFontDictionary(PdfDictionaryImpl fontDictionary);

        public abstract FontImpl CopyTo(IDocument newDocument, CopiedIndirectObjects copiedObjects);

        /// <summary>
        /// True when the font program may be embedded in the document.
        /// </summary>
        public virtual bool IsEmbeddable()
        {
            return false;
        }

        /// <summary>
        /// Removes the embedded font program, so that a viewer uses an installed font of the same
        /// name.
        /// </summary>
        public virtual void Unembed()
        {
            GetMainDictionary().Unembed();
        }

        /// <summary>
        /// The name without a subset tag: six capital letters and a plus sign at its start.
        /// </summary>
        public static string RemoveSubsetTag(string name)
        {
            if (name == null || name.Length < 7 || name[6] != '+')
                return name;

            for (int i = 0; i < 6; i++)
            {
                if (name[i] < 'A' || name[i] > 'Z')
                    return name;
            }

            return name.Substring(7);
        }
    }
}
