using System.Collections.Generic;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Pdf.Internal.PageOperations;
using BitMiracle.Quaralix.Pdf.Internal.Parsing;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    /// <summary>
    /// A form XObject: its content stream read as page operations (once, on first use), its
    /// /Matrix (identity when absent), /BBox and own /Resources (null when it has none, so the
    /// resources of the stream that draws it apply).
    /// </summary>
    internal partial class XObjectImpl
    {
        private readonly IDocument m_document;
        private readonly PdfStreamImpl m_stream;
        private readonly ResourceDictionary m_resources;
        private List<PageOperation> m_operations;

        public XObjectImpl(IDocument document, PdfStreamImpl stream)
        {
            m_document = document;
            m_stream = stream;

            PdfDictionaryImpl resources = document.GetDictionary(stream["Resources"]);
            if (resources != null)
                m_resources = new ResourceDictionary(stream, stream, resources);
        }

        public ResourceDictionary Resources
        {
            get { return m_resources; }
        }

        public PdfMatrix Matrix
        {
            get
            {
                PdfArrayImpl matrix = m_document.GetArray(m_stream["Matrix"]);
                if (matrix == null || matrix.Count != 6)
                    return PdfMatrix.Identity;

                return matrix.ToMatrix(m_document);
            }
        }

        public IList<PageOperation> GetOperations()
        {
            if (m_operations == null)
            {
                Stream data = m_stream.GetDecodedStream(m_document);
                data.Position = 0;
                m_operations = ContentStreamParser.Parse(data, false, m_document.OnError);
            }

            return m_operations;
        }
    }
}
