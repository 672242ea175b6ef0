using System.Collections.Generic;

namespace BitMiracle.Quaralix.Pdf.Internal.Objects
{
    /// <summary>
    /// Collects the indirect references met while walking objects (see
    /// <see cref="PdfObjectImpl.GetIndirectReferences"/>). With <c>uniqueIds</c> set, only the
    /// first reference to each object number is kept; otherwise every reference instance is kept
    /// (so that all of them can be renumbered).
    /// </summary>
    internal partial class IndirectObjects
    {
        private readonly bool m_uniqueIds;
        private readonly List<PdfIndirectReferenceImpl> m_objects = new List<PdfIndirectReferenceImpl>();
        private readonly HashSet<int> m_ids = new HashSet<int>();

        public IndirectObjects(bool uniqueIds)
        {
            m_uniqueIds = uniqueIds;
        }

        /// <summary>
        /// The references collected, in the order they were met.
        /// </summary>
        public IList<PdfIndirectReferenceImpl> Objects
        {
            get { return m_objects; }
        }

        /// <summary>
        /// The object numbers referred to.
        /// </summary>
        public ICollection<int> Ids
        {
            get { return m_ids; }
        }

        public int Count
        {
            get { return m_objects.Count; }
        }

        /// <summary>
        /// Adds a reference; returns true when its object number was not met before.
        /// </summary>
        public bool Add(PdfIndirectReferenceImpl reference)
        {
            bool isNew = m_ids.Add(reference.ID);
            if (isNew || !m_uniqueIds)
                m_objects.Add(reference);

            return isNew;
        }

        public bool Contains(int id)
        {
            return m_ids.Contains(id);
        }

        /// <summary>
        /// Adds the references reachable from <paramref name="root"/>: those it holds, those held
        /// by the objects they point to, and so on. Each object is visited once.
        /// </summary>
        public void AddReachableFrom(ICore provider, PdfObjectImpl root)
        {
            HashSet<int> visited = new HashSet<int>();
            Queue<int> pending = new Queue<int>();
            int known = m_objects.Count;

            if (root.IsReference)
                Add((PdfIndirectReferenceImpl)root);
            else
                root.GetIndirectReferences(this);

            while (true)
            {
                for (; known < m_objects.Count; known++)
                {
                    int id = m_objects[known].ID;
                    if (visited.Add(id))
                        pending.Enqueue(id);
                }

                if (pending.Count == 0)
                    break;

                int next = pending.Dequeue();
                if (!provider.HasObjectWithNumber(next))
                    continue;

                PdfObjectImpl obj = provider.GetObject(next);
                if (obj != null)
                    obj.GetIndirectReferences(this);
            }
        }
    }
}
