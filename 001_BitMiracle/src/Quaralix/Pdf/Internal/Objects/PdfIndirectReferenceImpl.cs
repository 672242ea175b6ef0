/*
 * Represents an "id generation R" reference to another PDF object, carrying only the ID and
 * generation. It writes itself with a renumbered ID and generation when the save context asks for
 * them. It cannot be cloned, so callers have to resolve it to its target first.
 */
using System.Globalization;

using BitMiracle.Quaralix.Pdf.Internal.Core;

namespace BitMiracle.Quaralix.Pdf.Internal.Objects
{
    internal class PdfIndirectReferenceImpl : PdfObjectImpl
    {
        public PdfIndirectReferenceImpl(int id, int generation)
            : base(id, generation)
        {
        }

        public override bool IsReference
        {
            get { return true; }
        }

        public override int GetHashCode()
        {
            int hash = 17;
            // Equal ID and generation always give equal hashes. The unchecked block lets the
            // multiply-add wrap on overflow instead of throwing.
            unchecked
            {
                hash = hash * 23 + ID.GetHashCode();
                hash = hash * 23 + Generation.GetHashCode();
                hash = hash * 23 + 'R'.GetHashCode();
                return hash;
            }
        }

        public override PdfObjectImpl Clone(CopiedIndirectObjects copiedObjects)
        {
            // Callers must resolve references before cloning, as PdfArrayImpl.Clone does with
            // GetDirectObject. Reaching this line throws with the object's ID string.
            throw new System.InvalidOperationException(
                string.Format(CultureInfo.InvariantCulture, "{0} : Indirect reference was not dereferenced", GetIdString()));
        }

        public override void Write(SaveContext context)
        {
            int objectID = ID;
            // When present, the mapper renumbers the ID for the output.
            if (context.Mapper != null)
                objectID = context.Mapper(ID);

            // When object streams are used, the generation is always written as 0.
            int generation = context.WithObjectStreams ? 0 : Generation;
            context.WriteIndirectReference(objectID, generation);
        }

        public override void GetIndirectReferences(IndirectObjects refs)
        {
            refs.Add(this);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} R", ID, Generation);
        }
    }
}
