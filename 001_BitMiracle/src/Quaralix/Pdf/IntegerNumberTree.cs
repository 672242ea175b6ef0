/*
 * Maps integer keys to PDF objects in a tree whose leaf entries sit under "Nums". Each public
 * member wraps the int in a PdfIntegerKey and hands it to the base-class search, insert or remove
 * helper, starting at m_root. ReadPair and CompareKeys supply the integer-specific parsing and
 * ordering that those helpers rely on.
 */
using System;
using System.Collections.Generic;

namespace BitMiracle.Quaralix.Pdf
{
    internal sealed class IntegerNumberTree : PdfTree<int>
    {
        private static readonly ErrorLog NumberTreeType = new ErrorLog("NumberTree");

        public IntegerNumberTree(PdfDocument doc) : this(doc, null)
        {
        }

        public IntegerNumberTree(PdfDocument doc, PdfObjectHolder catalog) : base("Nums", doc, catalog)
        {
        }

        public override PdfObject this[int key]
        {
            get
            {
                PdfKey keyObj = new PdfIntegerKey(key);
                return FindValue(m_root, keyObj);
            }
        }

        public override void Add(int key, PdfObject value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            PdfKey keyObj = new PdfIntegerKey(key);
            AddOrUpdateValue(m_root, keyObj, value);
        }

        public override bool ContainsKey(int key)
        {
            PdfKey keyObj = new PdfIntegerKey(key);
            // FindValue reports a missing key as null. Add never stores a null value, so any
            // non-null result means the key is present.
            return FindValue(m_root, keyObj) != null;
        }

        public override bool Remove(int key)
        {
            PdfKey keyObj = new PdfIntegerKey(key);
            return RemoveValue(m_root, keyObj);
        }

        protected override KeyValuePair<int, PdfObject>? ReadPair(PdfArray pairs, int i)
        {
            if (pairs == null)
                throw new ArgumentNullException("pairs");

            PdfKey keyObj = PdfConverter.AsNumber(pairs[i]);
            if (keyObj == null)
            {
                // ThrowIfNeeded decides whether a non-numeric key is fatal; if it returns, the
                // null result signals that no usable pair was read at this position.
                NumberTreeType.ThrowIfNeeded(pairs, "Expected number at position {0} but got {1}", i, pairs[i]);
                return null;
            }

            // The pairs array is read as alternating entries, so the value is the element right
            // after the key; the cast turns the key's Value into an int.
            return new KeyValuePair<int, PdfObject>((int)keyObj.Value, pairs[i + 1]);
        }

        protected override int CompareKeys(PdfObject first, PdfObject second)
        {
            if (first == null)
                throw new ArgumentNullException("first");

            if (second == null)
                throw new ArgumentNullException("second");

            if (!first.IsNumber || !second.IsNumber)
                throw new UnexpectedStructureException("Unexpected PDF structure. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us the file for review.");

            // The same instance is equal to itself, so the values are not read at all.
            if ((object)first == (object)second)
                return 0;

            int firstInt = (int)((PdfKey)first).Value;
            int secondInt = (int)((PdfKey)second).Value;
            // Example: keys 3 and 7 give -1, 7 and 7 give 0, and 9 and 2 give 1. Explicit
            // comparisons also avoid the overflow that subtracting values near the int limits
            // could cause.
            if (firstInt < secondInt)
                return -1;

            if (firstInt == secondInt)
                return 0;

            return 1;
        }
    }
}
