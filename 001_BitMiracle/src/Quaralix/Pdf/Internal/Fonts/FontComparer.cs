/*
 * Finds whether two font objects hold the same content, and gives a hash that agrees with that
 * test, so that matching fonts are found whatever their object numbers. Both walks resolve each
 * value through the provider with GetDirectObject and go into dictionaries and arrays down to
 * MaxDepth levels. Stream data is hashed and compared by its decoded bytes. The hash sums
 * dictionary entries, so key order has no effect, but mixes array items in order, as equal
 * compares them. A comparer holds only the provider, and each AreEqual call starts its own set of
 * visited pairs.
 */
using System.Collections.Generic;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
    /// <summary>
    /// Compares font dictionaries by content: the dictionaries they refer to (descriptor,
    /// descendant fonts, encodings, ToUnicode) are followed, and streams such as the font
    /// program are compared by their bytes (PdfStreamImpl.IsEqualTo), other values by
    /// PdfObjectImpl.IsEqualTo. References are followed; object numbers do not matter.
    /// </summary>
    internal sealed partial class FontComparer
    {
        /// <summary>
        /// Nesting limit for both walks: hash stops adding entries at this depth, and equal returns
        /// false for a pair deeper than it, so deep or cyclic structures end.
        /// </summary>
        private const int MaxDepth = 16;

        private readonly ICore m_provider;

        public FontComparer(ICore provider)
        {
            m_provider = provider;
        }

        /// <summary>
        /// A hash code that equal fonts share.
        /// </summary>
        public int CalculateHashCode(PdfObjectImpl obj)
        {
            return hash(obj, 0);
        }

        public bool AreEqual(PdfObjectImpl first, PdfObjectImpl second)
        {
            // A fresh set for each call, so pairs met in one comparison do not affect the next.
            return equal(first, second, new HashSet<long>(), 0);
        }

        private int hash(PdfObjectImpl obj, int depth)
        {
            PdfObjectImpl direct = m_provider.GetDirectObject(obj);
            // A reference that resolves to nothing hashes as 0.
            if (direct == null)
                return 0;

            unchecked
            {
                PdfDictionaryImpl dictionary = direct as PdfDictionaryImpl;
                if (dictionary != null)
                {
                    // The entry count is in the hash even when depth stops the walk over entries;
                    // an empty dictionary hashes to 17.
                    int result = 17 + dictionary.Count;
                    PdfStreamImpl stream = direct as PdfStreamImpl;
                    if (stream != null)
                        result = result * 23 + contentHash(stream);

                    // At the depth limit only the count and, for a stream, its content are hashed.
                    if (depth < MaxDepth)
                    {
                        // the order of the entries does not matter
                        foreach (string key in dictionary.Keys)
                            result += key.GetHashCode() * 31 + hash(dictionary[key], depth + 1);
                    }

                    return result;
                }

                PdfArrayImpl array = direct as PdfArrayImpl;
                if (array != null)
                {
                    // Items are mixed in order through result * 23, so the same items in another
                    // order usually give another hash.
                    int result = 19 + array.Count;
                    if (depth < MaxDepth)
                    {
                        foreach (PdfObjectImpl item in array)
                            result = result * 23 + hash(item, depth + 1);
                    }

                    return result;
                }

                MutableObject mutable = direct as MutableObject;
                if (mutable != null)
                    return mutable.CalculateHashCode(m_provider);

                return direct.GetHashCode();
            }
        }

        /// <summary>
        /// The hash of the decoded bytes of a stream (its dictionary, which may refer to other
        /// objects, is hashed by content separately).
        /// </summary>
        private int contentHash(PdfStreamImpl stream)
        {
            System.IO.Stream decoded = stream.GetDecodedStream(m_provider);
            // Rewinds before reading and again afterwards, so a later reader of the same decoded
            // stream starts at its beginning; a stream that cannot seek is read from its current
            // position.
            if (decoded.CanSeek)
                decoded.Position = 0;

            int result = 17;
            byte[] buffer = new byte[4096];
            int read;
            unchecked
            {
                while ((read = decoded.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < read; i++)
                        result = result * 23 + buffer[i];
                }
            }

            if (decoded.CanSeek)
                decoded.Position = 0;

            return result;
        }

        private bool equal(PdfObjectImpl first, PdfObjectImpl second, HashSet<long> compared, int depth)
        {
            PdfObjectImpl a = m_provider.GetDirectObject(first);
            PdfObjectImpl b = m_provider.GetDirectObject(second);
            // The same object on both sides, or null on both, is equal at once.
            if (a == b)
                return true;

            // Only one side missing, or a walk past the depth limit, counts as different.
            if (a == null || b == null || depth > MaxDepth)
                return false;

            // A pair of indirect objects met again (a cycle) counts as equal here; the rest of
            // the comparison decides.
            if (a.Indirect && b.Indirect && !compared.Add(((long)a.ID << 32) | (uint)b.ID))
                return true;

            PdfDictionaryImpl dictionaryA = a as PdfDictionaryImpl;
            PdfDictionaryImpl dictionaryB = b as PdfDictionaryImpl;
            if (dictionaryA != null || dictionaryB != null)
            {
                // Both sides must be dictionaries, and both streams or neither; a stream's data is
                // checked before its entries.
                if (dictionaryA == null || dictionaryB == null || dictionaryA.IsStream != dictionaryB.IsStream)
                    return false;

                if (dictionaryA.IsStream && !((PdfStreamImpl)dictionaryA).IsEqualTo((PdfStreamImpl)dictionaryB, m_provider, m_provider))
                    return false;

                // Equal counts, with every key of the first found in the second, mean the key sets
                // are the same.
                if (dictionaryA.Count != dictionaryB.Count)
                    return false;

                foreach (string key in dictionaryA.Keys)
                {
                    if (!dictionaryB.ContainsKey(key) || !equal(dictionaryA[key], dictionaryB[key], compared, depth + 1))
                        return false;
                }

                return true;
            }

            PdfArrayImpl arrayA = a as PdfArrayImpl;
            PdfArrayImpl arrayB = b as PdfArrayImpl;
            if (arrayA != null || arrayB != null)
            {
                // Arrays must have the same length and match item by item in the same order.
                if (arrayA == null || arrayB == null || arrayA.Count != arrayB.Count)
                    return false;

                for (int i = 0; i < arrayA.Count; i++)
                {
                    if (!equal(arrayA[i], arrayB[i], compared, depth + 1))
                        return false;
                }

                return true;
            }

            // Anything that is neither a dictionary nor an array is compared by its own IsEqualTo.
            return a.IsEqualTo(b);
        }
    }
}
