using System;

using BitMiracle.Quaralix.Pdf.Internal;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// Settings for a new document: where its stream data is kept and how fonts outside the
    /// document are loaded.
    /// </summary>
    public sealed partial class PdfConfigurationOptions
    {
        private readonly IPdfStreamProvider m_streamProvider;

        private PdfConfigurationOptions(IPdfStreamProvider streamProvider)
        {
            m_streamProvider = streamProvider;
        }

        /// <summary>
        /// The provider of the memory streams the document uses.
        /// </summary>
        public IPdfStreamProvider StreamProvider
        {
            get { return m_streamProvider; }
        }

        /// <summary>
        /// Loads fonts by family name when the document needs them; null when none is set.
        /// </summary>
        public IFontLoader FontLoader { get; set; }

        /// <summary>
        /// Creates options with the default stream provider, which keeps stream data in memory.
        /// </summary>
        public static PdfConfigurationOptions Create()
        {
            return new PdfConfigurationOptions(new MemoryStreamProvider());
        }

        /// <summary>
        /// Creates options with the given stream provider.
        /// </summary>
        /// <param name="streamProvider">The provider of the memory streams the document uses.</param>
        public static PdfConfigurationOptions CreateWithStreamProvider(IPdfStreamProvider streamProvider)
        {
            if (streamProvider == null)
                throw new ArgumentNullException(nameof(streamProvider));

            return new PdfConfigurationOptions(streamProvider);
        }
    }
}
