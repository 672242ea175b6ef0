/*
 * Holds the settings used when a document is saved and exposes them to callers through a public
 * PdfSaveOptions wrapper. The PDF version is not stored here: it is read from and written to the
 * document. Turning on PDF/A output also embeds fonts in the document right away.
 */
using System;
using BitMiracle.Quaralix.Pdf.Internal.Fonts;
using BitMiracle.Quaralix.Pdf.PublicToInternal;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    internal class SaveOptionsImpl
    {
        private PublicMapper<PdfSaveOptions> m_publicMapper;
        private IDocument m_document;
        private bool m_producePdfA;

        public SaveOptionsImpl(IDocument document)
        {
            m_document = document;
            // The wrapper is built by a delegate that hands it this instance.
            m_publicMapper = new PublicMapper<PdfSaveOptions>(delegate()
            {
                return new PdfSaveOptions(this);
            });

            // Defaults: Flate compression, unused-object removal, indirect-object optimization,
            // unformatted output, and metadata preferred during sync. Object streams,
            // linearization and encryption start as false.
            Compression = PdfCompression.Flate;
            RemoveUnusedObjects = true;
            OptimizeIndirectObjects = true;
            WriteWithoutFormatting = true;
            MetadataSyncMode = PdfMetadataSyncMode.PreferMetadata;
        }

        public PdfSaveOptions Public
        {
            get { return m_publicMapper.Public; }
        }

        public PdfCompression Compression
        {
            get;
            set;
        }

        public PdfVersion Version
        {
            get { return m_document.GetOutputFormat(); }
            set
            {
                // The version can only stay the same or go up, because the comparison is made
                // against the document's current output format.
                if (value < Version)
                    throw new ArgumentException("Can not set PDF format version less than the current PDF version of the document.");

                m_document.EnsureVersionIs(value);
            }
        }

        public bool ProducePdfA
        {
            get
            {
                return m_producePdfA;
            }
            set
            {
                // Returns early when the value is unchanged, so enabling PDF/A twice embeds fonts
                // only once. Switching it off does not undo the embedding.
                if (m_producePdfA == value)
                    return;

                if (value)
                    embedAllFonts();

                m_producePdfA = value;
            }
        }

        public bool RemoveUnusedObjects
        {
            get;
            set;
        }

        public bool OptimizeIndirectObjects
        {
            get;
            set;
        }

        public bool WriteWithoutFormatting
        {
            get;
            set;
        }

        public bool UseObjectStreams
        {
            get;
            set;
        }

        public bool WriteEncrypted
        {
            get;
            internal set;
        }

        public bool Linearize
        {
            get;
            set;
        }

        public PdfMetadataSyncMode MetadataSyncMode
        {
            get;
            set;
        }

        private void embedAllFonts()
        {
            // Only fonts created through the API that report themselves embeddable are embedded;
            // all other fonts are left as they are.
            foreach (FontImpl font in m_document.GetFontsManager().GetFonts())
            {
                CreatedFont createdFont = font as CreatedFont;
                if (createdFont == null)
                    continue;

                if (!createdFont.IsEmbeddable())
                    continue;

                createdFont.Embed();
            }
        }
    }
}
