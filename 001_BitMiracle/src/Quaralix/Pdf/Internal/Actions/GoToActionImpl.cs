using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Actions
{
    /// <summary>
    /// A go-to action: shows a destination (a view of a page) of the same document.
    /// </summary>
    internal partial class GoToActionImpl
    {
        private readonly DocumentViewImpl m_view;
        private PdfDictionaryImpl m_dictionary;
        private PdfGoToAction m_public;

        public GoToActionImpl(DocumentViewImpl view)
        {
            m_view = view;
        }

        public PdfGoToAction Public
        {
            get
            {
                if (m_public == null)
                    m_public = new PdfGoToAction(this);

                return m_public;
            }
        }

        /// <summary>
        /// The action dictionary, made on first use so the destination takes the page's final
        /// size.
        /// </summary>
        public PdfDictionaryImpl GetDictionary(ICore provider)
        {
            if (m_dictionary == null)
            {
                m_dictionary = new PdfDictionaryImpl();
                m_dictionary.Add("Type", PdfNameImpl.CreateFromRawValue("Action"));
                m_dictionary.Add("S", PdfNameImpl.CreateFromRawValue("GoTo"));
                m_dictionary.Add("D", m_view.GetDestinationArray());
                provider.Register(m_dictionary);
            }

            return m_dictionary;
        }
    }
}
