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
    }
}
