using BitMiracle.Quaralix.Pdf.Internal.Core;

namespace BitMiracle.Quaralix.Pdf.Internal.Objects
{
    /// <summary>
    /// Base class of the container objects (arrays, dictionaries, streams). A container keeps a
    /// flag telling whether it changed since it was read, and a direct container passes a change
    /// up to the container that holds it, so the indirect object that owns it is marked too.
    /// </summary>
    internal abstract partial class MutableObject : PdfObjectImpl
    {
        protected bool m_modified;

        /// <summary>
        /// The container that holds this object directly, if any.
        /// </summary>
        private MutableObject m_parent;

        protected MutableObject()
        {
        }

        public override bool IsMutable
        {
            get { return true; }
        }

        public bool Modified
        {
            get { return m_modified; }
        }

        public void SetModified()
        {
            m_modified = true;

            // The chain is short (a parent is only set for direct children), but a malformed
            // structure could still make a loop; stop at an already modified parent.
            MutableObject parent = m_parent;
            while (parent != null && !parent.m_modified)
            {
                parent.m_modified = true;
                parent = parent.m_parent;
            }
        }

        /// <summary>
        /// Calculates a hash code from the content, so that objects with equal content (see
        /// <see cref="PdfObjectImpl.IsEqualTo"/>) get equal codes. Indirect references count by
        /// their object number and generation, not by the objects they point to.
        /// </summary>
        public virtual int CalculateHashCode(ICore provider)
        {
            return GetHashCode();
        }

        /// <summary>
        /// Marks this container as modified and makes it the parent of <paramref name="obj"/> when
        /// that is a direct container.
        /// </summary>
        protected void MarkSelfAndObject(PdfObjectImpl obj)
        {
            SetModified();
            SetParentForObject(obj);
        }

        protected void SetParentForObject(PdfObjectImpl obj)
        {
            MutableObject mutable = obj as MutableObject;
            if (mutable != null && !mutable.Indirect && !ReferenceEquals(mutable, this))
                mutable.m_parent = this;
        }

        protected static int UpdateHashCodeWithObjectHasCode(ICore provider, int hash, PdfObjectImpl obj)
        {
            int objectHash;
            MutableObject mutable = obj as MutableObject;
            if (mutable != null && !mutable.Indirect)
                objectHash = mutable.CalculateHashCode(provider);
            else if (obj.Indirect && !obj.IsReference)
                objectHash = new PdfIndirectReferenceImpl(obj.ID, obj.Generation).GetHashCode();
            else
                objectHash = obj.GetHashCode();

            unchecked
            {
                return hash * 23 + objectHash;
            }
        }
    }
}
