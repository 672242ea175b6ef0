using System.Collections;
using System.Collections.Generic;

namespace BitMiracle.Quaralix.Pdf.Internal.Objects
{
    /// <summary>
    /// Enumerates the items of a container as the container holds them for others: an item
    /// that has become an indirect object is given as a reference to it.
    /// </summary>
    internal sealed partial class ObjectsEnumerator : IEnumerator<PdfObjectImpl>
    {
        private readonly IEnumerator<PdfObjectImpl> m_items;

        public ObjectsEnumerator(IEnumerator<PdfObjectImpl> items)
        {
            m_items = items;
        }

        public PdfObjectImpl Current
        {
            get { return ObjectUtils.ToIndirectIfPossible(m_items.Current); }
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            return m_items.MoveNext();
        }

        public void Reset()
        {
            m_items.Reset();
        }

        public void Dispose()
        {
            m_items.Dispose();
        }
    }
}
