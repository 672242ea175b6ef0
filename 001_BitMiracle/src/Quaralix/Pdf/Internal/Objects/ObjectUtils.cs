using System.Collections.Generic;

namespace BitMiracle.Quaralix.Pdf.Internal.Objects
{
    /// <summary>
    /// Rules shared by the object classes: how containers hold indirect objects, how references
    /// are collected and when two objects count as equal.
    /// </summary>
    internal static partial class ObjectUtils
    {
        /// <summary>
        /// Containers hold indirect objects through references: for an indirect object this
        /// returns a new reference to it, for a direct object (or a reference) the object itself.
        /// </summary>
        public static PdfObjectImpl ToIndirectIfPossible(PdfObjectImpl obj)
        {
            if (obj == null || !obj.Indirect || obj.IsReference)
                return obj;

            return new PdfIndirectReferenceImpl(obj.ID, obj.Generation);
        }

        /// <summary>
        /// Adds the references found in the items (and, for direct containers, inside them).
        /// </summary>
        public static void GetIndirectReferences(IEnumerable<PdfObjectImpl> items, IndirectObjects refs)
        {
            foreach (PdfObjectImpl item in items)
            {
                if (item != null)
                    item.GetIndirectReferences(refs);
            }
        }

        /// <summary>
        /// Returns the dictionary that holds an inheritable entry: <paramref name="dict"/> itself
        /// when it has the key, otherwise the nearest ancestor along the Parent entries that has
        /// it, or null.
        /// </summary>
        public static PdfDictionaryImpl GetInheritableItemContainer(ICore provider, PdfDictionaryImpl dict, string key)
        {
            HashSet<PdfDictionaryImpl> visited = new HashSet<PdfDictionaryImpl>();
            PdfDictionaryImpl current = dict;
            while (current != null && visited.Add(current))
            {
                if (current[key] != null)
                    return current;

                PdfObjectImpl parent = current["Parent"];
                current = parent != null ? provider.GetDictionary(parent) : null;
            }

            return null;
        }

        /// <summary>
        /// Returns the value of the name the object is (or refers to), or null.
        /// </summary>
        public static string GetName(ICore provider, PdfObjectImpl obj)
        {
            if (obj == null)
                return null;

            PdfNameImpl name = provider.GetName(obj);
            return name != null ? name.Value : null;
        }

        /// <summary>
        /// The equality used to find duplicate objects: references are equal when they point to
        /// the same object; arrays when their items are equal in order; other objects by
        /// <see cref="PdfObjectImpl.IsEqualTo"/> (dictionaries compare their entries with this
        /// rule).
        /// </summary>
        public static bool AreEqual(PdfObjectImpl first, PdfObjectImpl second)
        {
            if (ReferenceEquals(first, second))
                return true;

            if (first == null || second == null)
                return false;

            if (first.IsReference || second.IsReference)
            {
                return first.IsReference && second.IsReference &&
                       first.ID == second.ID && first.Generation == second.Generation;
            }

            if (first.IsArray || second.IsArray)
            {
                PdfArrayImpl firstArray = first as PdfArrayImpl;
                PdfArrayImpl secondArray = second as PdfArrayImpl;
                if (firstArray == null || secondArray == null || firstArray.Count != secondArray.Count)
                    return false;

                for (int i = 0; i < firstArray.Count; i++)
                {
                    if (!AreEqual(firstArray[i], secondArray[i]))
                        return false;
                }

                return true;
            }

            return first.IsEqualTo(second);
        }
    }
}
