/*
 * Base class for patterns owned by a document; it holds that document and a public wrapper that is
 * built on demand. Create turns a stream into a TilingPatternImpl when it qualifies and returns
 * null otherwise, so tiling is the only kind built here. CopyTo copies the pattern dictionary into
 * another document and reuses any pattern already registered there for that dictionary, so
 * repeated copies share one instance. Otherwise the subclass builds the copy, which is then
 * registered.
 */
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    internal abstract class PatternImpl
    {
        private PublicToInternal.PublicMapper<PdfPattern> m_publicMapper;
        private IDocument m_document;

        public abstract PdfDictionaryImpl Dictionary { get; }

        public PatternImpl(IDocument document)
        {
            m_document = document;
        }

        public PdfPattern Public
        {
            get
            {
                // The mapper is created on first access and reused afterwards; it calls
                // createPublicPattern to produce the wrapper.
                if (m_publicMapper == null)
                {
                    m_publicMapper = new PublicToInternal.PublicMapper<PdfPattern>(
                        new PublicToInternal.MappingUtils.Factory<PdfPattern>(this.createPublicPattern));
                }

                return m_publicMapper.Public;
            }
        }

        public IDocument Document
        {
            get { return m_document; }
        }

        public static PatternImpl Create(IDocument document, PdfObjectImpl obj)
        {
            PdfStreamImpl stream = obj as PdfStreamImpl;
            if (stream == null)
                return null;

            if (TilingPatternImpl.CanUse(document, stream))
                return new TilingPatternImpl(document, stream);

            return null;
        }

        public PatternImpl CopyTo(IDocument newDocument,
            CopiedIndirectObjects copiedObjects)
        {
            PdfDictionaryImpl patternDict = copiedObjects.GetOrCopy(this.Dictionary);
            PatternImpl pattern = newDocument.GetPatternForDictionary(patternDict);
            if (pattern != null)
                return pattern;

            PatternImpl newPattern = this.copyTo(newDocument, patternDict, copiedObjects);
            newDocument.AddPattern(newPattern);

            return newPattern;
        }

        protected abstract PdfPattern createPublicPattern();

        protected abstract PatternImpl copyTo(IDocument newDocument,
            PdfDictionaryImpl newPatternDict, CopiedIndirectObjects copiedObjects);
    }
}
