using System.Collections.Generic;

namespace BitMiracle.Quaralix.Pdf.Internal.Objects
{
    /// <summary>
    /// The state of a copy of objects from one document (or one place) to another: which
    /// indirect objects of the source were copied already, and to what. A copy of an indirect
    /// object is registered in the target, so it becomes an indirect object there too; each
    /// source object is copied once however often it is reached.
    /// </summary>
    internal partial class CopiedIndirectObjects
    {
        private readonly ICore m_source;
        private readonly ICore m_target;
        private readonly Dictionary<int, PdfObjectImpl> m_copies = new Dictionary<int, PdfObjectImpl>();

        public CopiedIndirectObjects(ICore source, ICore target)
        {
            m_source = source;
            m_target = target;
        }

        /// <summary>
        /// The document the objects come from; references found in copied objects are resolved
        /// there.
        /// </summary>
        public ICore Source
        {
            get { return m_source; }
        }

        public ICore TargetProvider
        {
            get { return m_target; }
        }

        /// <summary>
        /// Records <paramref name="copy"/> as the copy of the source object with number
        /// <paramref name="id"/> and registers it in the target. The clone methods call this
        /// before they copy the content, so cycles lead back to the copy.
        /// </summary>
        public void Add(int id, PdfObjectImpl copy)
        {
            m_copies[id] = copy;
            if (m_target != null && !copy.Indirect)
                m_target.Register(copy);
        }

        public bool ContainsKey(PdfObjectImpl obj)
        {
            return obj != null && obj.Indirect && m_copies.ContainsKey(obj.ID);
        }

        /// <summary>
        /// Returns the copy of the object: the one made before for an indirect object already
        /// copied, otherwise a new clone. A reference is resolved in the source first.
        /// </summary>
        public T GetOrCopy<T>(T obj) where T : PdfObjectImpl
        {
            if (obj == null)
                return null;

            PdfObjectImpl source = obj;
            if (source.IsReference)
                source = m_source.GetDirectObject(source);

            if (source == null)
                return null;

            PdfObjectImpl copy;
            if (source.Indirect && m_copies.TryGetValue(source.ID, out copy))
                return (T)copy;

            return (T)source.Clone(this);
        }
    }
}
