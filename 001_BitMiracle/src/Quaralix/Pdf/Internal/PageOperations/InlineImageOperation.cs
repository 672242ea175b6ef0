using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Pdf.Internal.Operators;

namespace BitMiracle.Quaralix.Pdf.Internal.PageOperations
{
    /// <summary>
    /// An inline image: the BI … ID … EI sequence read as one operation. The dictionary keeps the
    /// keys as written (abbreviated or not); Data holds the bytes between ID and EI, still encoded.
    /// </summary>
    internal sealed partial class InlineImageOperation : PageOperation
    {
        private readonly PdfDictionaryImpl m_dictionary;
        private readonly byte[] m_data;

        public InlineImageOperation(PdfDictionaryImpl dictionary, byte[] data)
            : base(OperatorNames.BeginInlineImage)
        {
            m_dictionary = dictionary;
            m_data = data;
        }

        public PdfDictionaryImpl Dictionary
        {
            get { return m_dictionary; }
        }

        public byte[] Data
        {
            get { return m_data; }
        }
    }
}
