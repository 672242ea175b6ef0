using System;
using System.Collections;
using System.Collections.Generic;

using BitMiracle.Quaralix.Pdf.Internal;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// The pages of a document, in order.
    /// </summary>
    public sealed partial class PdfPageCollection : IEnumerable<PdfPage>
    {
        private readonly PdfDocumentImpl m_document;

        internal PdfPageCollection(PdfDocumentImpl document)
        {
            m_document = document;
        }

        /// <summary>
        /// The number of pages.
        /// </summary>
        public int Count
        {
            get { return m_document.PageCount; }
        }

        /// <summary>
        /// The page at the zero-based index.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">There is no page at the index.</exception>
        public PdfPage this[int index]
        {
            get { return m_document.GetPage(index).Public; }
        }

        /// <summary>
        /// Returns an enumerator over the pages.
        /// </summary>
        public IEnumerator<PdfPage> GetEnumerator()
        {
            // Pages added while enumerating are visited too.
            for (int i = 0; i < m_document.PageCount; ++i)
                yield return m_document.GetPage(i).Public;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
