/*
 * Maps text keys to PDF objects in a tree whose leaf entries sit under "Names". It builds a
 * PdfName from each string before calling the base-class search, insert and remove helpers at
 * m_root. Lookups go through the private FindValue, which retries with a key from
 * PdfName.CreateHex when the plain key is not found and its bytes are not a valid PDF string.
 * CompareNames orders keys bytewise. CompareKeys and ReadPair supply the ordering and parsing the
 * base helpers use.
 */
using System;
using System.Collections.Generic;

namespace BitMiracle.Quaralix.Pdf
{
    internal sealed class StringNameTree : PdfTree<string>
    {
        private static readonly ErrorLog NameTreeType = new ErrorLog("NameTree");

        public StringNameTree(PdfDocument doc) : this(doc, null)
        {
        }

        public StringNameTree(PdfDocument doc, PdfObjectHolder catalog) : base("Names", doc, catalog)
        {
        }

        public override PdfObject this[string key]
        {
            get
            {
                // Null and empty keys are both rejected with ArgumentNullException, here and in
                // every other public member.
                if (string.IsNullOrEmpty(key))
                    throw new ArgumentNullException("key");

                PdfName tmp;
                return FindValue(key, out tmp);
            }
        }

        public override void Add(string key, PdfObject value)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException("key");

            if (value == null)
                throw new ArgumentNullException("value");

            // Add stores only the plain PdfName form; the CreateHex form is tried only during
            // lookups.
            PdfName keyObj = new PdfName(key);
            AddOrUpdateValue(m_root, keyObj, value);
        }

        public override bool ContainsKey(string key)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException("key");

            PdfName tmp;
            return FindValue(key, out tmp) != null;
        }

        public override bool Remove(string key)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException("key");

            PdfName foundKey;
            // Removal uses whichever key form FindValue matched, so an entry found only under the
            // CreateHex form is still removed by its text.
            if (FindValue(key, out foundKey) == null)
                return false;

            return RemoveValue(m_root, foundKey);
        }

        internal static int CompareNames(PdfName first, PdfName second)
        {
            if (first == null)
                throw new ArgumentNullException("first");

            if (second == null)
                throw new ArgumentNullException("second");

            if ((object)first == (object)second)
                return 0;

            // Keys are compared as raw unsigned bytes, and the first differing byte decides. When
            // one key is a prefix of the other, the shorter sorts first: "ab" against "abc" gives
            // -1, while "b" against "abc" gives 1 at the first byte.
            byte[] firstBytes = first.Bytes;
            byte[] secondBytes = second.Bytes;
            int len = Math.Min(firstBytes.Length, secondBytes.Length);
            for (int i = 0; i < len; ++i)
            {
                if (firstBytes[i] == secondBytes[i])
                    continue;

                if (firstBytes[i] > secondBytes[i])
                    return 1;

                return -1;
            }

            if (firstBytes.Length == secondBytes.Length)
                return 0;

            if (firstBytes.Length > secondBytes.Length)
                return 1;

            return -1;
        }

        protected override KeyValuePair<string, PdfObject>? ReadPair(PdfArray pairs, int i)
        {
            if (pairs == null)
                throw new ArgumentNullException("pairs");

            // A null result means this element cannot be used as a string key.
            PdfName keyObj = PdfConverter.AsDirectByteString(pairs[i]);
            if (keyObj == null)
            {
                // If ThrowIfNeeded returns, the null result signals that no pair could be read at
                // this position.
                NameTreeType.ThrowIfNeeded(pairs, "Expected string at position {0} but got {1}", i, pairs[i]);
                return null;
            }

            // The key's Text becomes the string key, and the next array element becomes its value.
            return new KeyValuePair<string, PdfObject>(keyObj.Text, pairs[i + 1]);
        }

        protected override int CompareKeys(PdfObject first, PdfObject second)
        {
            if (first == null)
                throw new ArgumentNullException("first");

            if (second == null)
                throw new ArgumentNullException("second");

            if (!first.IsString || !second.IsString)
            {
                throw new UnexpectedStructureException("Unexpected PDF structure. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us the file for review.");
            }

            // The IsString check above is what this cast to PdfName depends on.
            return CompareNames((PdfName)first, (PdfName)second);
        }

        private PdfObject FindValue(string key, out PdfName foundKey)
        {
            foundKey = new PdfName(key);
            PdfObject value = FindValue(m_root, foundKey);
            if (value == null)
            {
                // If the plain key's bytes already form a valid PDF string, the miss stands.
                // Otherwise the search is repeated with the key built by PdfName.CreateHex, and
                // foundKey is left holding that form for Remove.
                if (PdfName.IsValidPdfString(foundKey.Bytes))
                    return null;

                foundKey = PdfName.CreateHex(key);
                value = FindValue(m_root, foundKey);
            }

            return value;
        }
    }
}
