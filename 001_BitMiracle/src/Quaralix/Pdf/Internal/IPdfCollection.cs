/*
 * Adds positional access (indexer, GetAt, IndexOf, RemoveAt) to both the generic and non-generic
 * ICollection contracts.
 */
using System.Collections.Generic;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    internal interface IPdfCollection<T> : ICollection<T>, System.Collections.ICollection
    {
        T this[int index] { get; }
        T GetAt(int index);
        int IndexOf(T item);
        void RemoveAt(int index);
    }
}
