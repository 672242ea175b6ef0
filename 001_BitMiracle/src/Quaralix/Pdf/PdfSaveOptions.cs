using BitMiracle.Quaralix.Pdf.Internal;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// Options that control how a document is saved.
    /// </summary>
    /// <remarks>
    /// The options of a document (<c>PdfDocument.SaveOptions</c>) act on that document directly.
    /// Options created with the public constructor hold their own values; they apply to the
    /// document they are passed to when it is saved.
    /// </remarks>
    public partial class PdfSaveOptions
    {
        private readonly SaveOptionsImpl m_impl;

        private PdfCompression m_compression = PdfCompression.Flate;
        private bool m_removeUnusedObjects = true;
        private bool m_optimizeIndirectObjects = true;
        private bool m_writeWithoutFormatting = true;
        private bool m_useObjectStreams;
        private bool m_linearize;
        private PdfVersion? m_version;

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfSaveOptions"/> class with the default
        /// options: Flate compression, unused objects removed, duplicate objects merged and no
        /// formatting.
        /// </summary>
        public PdfSaveOptions()
        {
            UpdateModifiedDate = true;
            UpdateProducer = true;
        }

        internal PdfSaveOptions(SaveOptionsImpl impl)
            : this()
        {
            m_impl = impl;
        }

        /// <summary>
        /// Gets or sets the compression applied to streams that are not compressed yet.
        /// </summary>
        public PdfCompression Compression
        {
            get { return m_impl != null ? m_impl.Compression : m_compression; }
            set
            {
                if (m_impl != null)
                    m_impl.Compression = value;
                else
                    m_compression = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether objects that can not be reached from the
        /// document catalog and the document information are left out.
        /// </summary>
        public bool RemoveUnusedObjects
        {
            get { return m_impl != null ? m_impl.RemoveUnusedObjects : m_removeUnusedObjects; }
            set
            {
                if (m_impl != null)
                    m_impl.RemoveUnusedObjects = value;
                else
                    m_removeUnusedObjects = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether equal indirect objects are written once and
        /// all references point to that one.
        /// </summary>
        public bool OptimizeIndirectObjects
        {
            get { return m_impl != null ? m_impl.OptimizeIndirectObjects : m_optimizeIndirectObjects; }
            set
            {
                if (m_impl != null)
                    m_impl.OptimizeIndirectObjects = value;
                else
                    m_optimizeIndirectObjects = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether objects are written without line breaks and
        /// indentation.
        /// </summary>
        public bool WriteWithoutFormatting
        {
            get { return m_impl != null ? m_impl.WriteWithoutFormatting : m_writeWithoutFormatting; }
            set
            {
                if (m_impl != null)
                    m_impl.WriteWithoutFormatting = value;
                else
                    m_writeWithoutFormatting = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether objects are packed into object streams and a
        /// cross-reference stream is written. This requires PDF 1.5.
        /// </summary>
        public bool UseObjectStreams
        {
            get { return m_impl != null ? m_impl.UseObjectStreams : m_useObjectStreams; }
            set
            {
                if (m_impl != null)
                    m_impl.UseObjectStreams = value;
                else
                    m_useObjectStreams = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the document is saved linearized (optimized
        /// for fast web view).
        /// </summary>
        public bool Linearize
        {
            get { return m_impl != null ? m_impl.Linearize : m_linearize; }
            set
            {
                if (m_impl != null)
                    m_impl.Linearize = value;
                else
                    m_linearize = value;
            }
        }

        /// <summary>
        /// Gets or sets the version of the saved document. The version can only be raised.
        /// </summary>
        public PdfVersion Version
        {
            get
            {
                if (m_impl != null)
                    return m_impl.Version;

                return m_version ?? PdfVersion.Pdf14;
            }
            set
            {
                if (m_impl != null)
                    m_impl.Version = value;
                else
                    m_version = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the modification date in the document
        /// information is set to the time of saving.
        /// </summary>
        public bool UpdateModifiedDate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the producer in the document information is
        /// set to this library.
        /// </summary>
        public bool UpdateProducer { get; set; }

        /// <summary>
        /// Gets or sets the handler that encrypts the saved document. When <see langword="null"/>,
        /// the document is saved without encryption.
        /// </summary>
        public PdfEncryptionHandler EncryptionHandler { get; set; }

        /// <summary>
        /// Copies the options held by this instance to the options of a document.
        /// </summary>
        internal void ApplyTo(SaveOptionsImpl options)
        {
            if (m_impl == options)
                return;

            options.Compression = Compression;
            options.RemoveUnusedObjects = RemoveUnusedObjects;
            options.OptimizeIndirectObjects = OptimizeIndirectObjects;
            options.WriteWithoutFormatting = WriteWithoutFormatting;
            options.UseObjectStreams = UseObjectStreams;
            options.Linearize = Linearize;

            // A version that was never set, or is not above the document's version, leaves the
            // document's version as it is.
            PdfVersion? version = (m_impl != null) ? m_impl.Version : m_version;
            if (version.HasValue && version.Value > options.Version)
                options.Version = version.Value;
        }
    }
}
