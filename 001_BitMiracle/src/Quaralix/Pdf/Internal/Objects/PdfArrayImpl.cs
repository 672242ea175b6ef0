/*
 * Holds a PDF array as an ordered list of objects. Arrays come from parsed tokens, from
 * rectangles, boxes, matrices or doubles, or from the add and insert methods, and they convert
 * back to boxes, matrices and number or boolean arrays. Typed getters pass each item through an
 * ICore provider, which decides whether the item counts as a number, name or boolean. Item changes
 * go through MarkSelfAndObject or SetModified, and Write serializes the items in order between
 * square brackets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using BitMiracle.Quaralix.Pdf.Internal.Core;

namespace BitMiracle.Quaralix.Pdf.Internal.Objects
{
    internal class PdfArrayImpl : MutableObject, IEnumerable<PdfObjectImpl>
    {
        /// <summary>
        /// Add and Insert check this limit: once the list holds this many items, either call throws
        /// InvalidOperationException.
        /// </summary>
        private const int MaxItemCount = 81910;

        private const string UnexpectedStructureMessage =
            "Unexpected PDF structure. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us a file for review.";

        /// <summary>
        /// Number of items written per line when formatting is on. A value of zero (the default) or
        /// less puts all items on one line.
        /// </summary>
        private int m_itemsPerLine;
        protected List<PdfObjectImpl> m_items = new List<PdfObjectImpl>();

        public PdfArrayImpl()
        {
        }

        public PdfArrayImpl(int itemsPerLine)
        {
            m_itemsPerLine = itemsPerLine;
        }

        public int Count
        {
            get { return m_items.Count; }
        }

        public override bool IsArray
        {
            get { return true; }
        }

        public PdfObjectImpl this[int index]
        {
            get
            {
                // A negative or past-the-end index throws here. The optional getters below go
                // through this indexer, so their "optional" is about the item's type, not about
                // whether it exists.
                if (index < 0 || index >= m_items.Count)
                    throw new ArgumentOutOfRangeException("index");

                return m_items[index];
            }
        }

        public static PdfArrayImpl FromRectangle(PdfRectangle rectangle)
        {
            PdfArrayImpl array = new PdfArrayImpl();
            array.AddReal(rectangle.Left);
            array.AddReal(rectangle.Bottom);
            array.AddReal(rectangle.Right);
            array.AddReal(rectangle.Top);
            return array;
        }

        public static PdfArrayImpl FromParser(PdfParserImpl parser)
        {
            PdfArrayImpl array = new PdfArrayImpl();
            array.m_modified = true;

            PdfObjectImpl obj;
            // Reads objects until the parser returns null.
            while ((obj = parser.GetNextObject(false)) != null)
            {
                // The R keyword arrives as the PdfUnknownImpl.R marker after its two numbers are
                // already stored. When the two preceding items are integers, they are removed and
                // replaced by one reference; for example, items 12 0 followed by R become a single
                // 12 0 R item. If there are fewer than two items, or they are not integers, the
                // marker itself is added as an item.
                if (ReferenceEquals(obj, PdfUnknownImpl.R) && array.Count > 1)
                {
                    PdfObjectImpl last = array[array.Count - 1];
                    PdfObjectImpl beforeLast = array[array.Count - 2];
                    if (last.IsInteger && beforeLast.IsInteger)
                    {
                        int id = (int)((PdfNumberImpl)beforeLast).IntValue;
                        int generation = (int)((PdfNumberImpl)last).IntValue;
                        obj = new PdfIndirectReferenceImpl(id, generation);
                        array.RemoveAt(array.Count - 1);
                        array.RemoveAt(array.Count - 1);
                    }
                }

                // While reading operands of a page operation, a nested array ends the loop and is
                // not added to the result.
                if (parser.FromPageOperation && obj.IsArray)
                    break;

                PdfObjectImpl item = ObjectUtils.ToIndirectIfPossible(obj);
                array.m_items.Add(item);
                array.MarkSelfAndObject(item);
            }

            // The array is returned with its modified flag cleared, so loading alone does not
            // count as a change.
            array.m_modified = false;
            return array;
        }

        public static PdfArrayImpl FromBox(PdfBox box)
        {
            PdfArrayImpl array = new PdfArrayImpl();
            array.AddReal(box.Left);
            array.AddReal(box.Bottom);
            array.AddReal(box.Right);
            array.AddReal(box.Top);
            return array;
        }

        public static PdfArrayImpl FromMatrix(PdfMatrix matrix)
        {
            PdfArrayImpl array = new PdfArrayImpl();
            array.AddReal(matrix.M11);
            array.AddReal(matrix.M12);
            array.AddReal(matrix.M21);
            array.AddReal(matrix.M22);
            array.AddReal(matrix.OffsetX);
            array.AddReal(matrix.OffsetY);
            return array;
        }

        /// <summary>
        /// Every value becomes a real-number item, whole values included. The array is flagged
        /// modified once, after all items are added.
        /// </summary>
        public static PdfArrayImpl FromDoubles(double[] values)
        {
            PdfArrayImpl array = new PdfArrayImpl();
            foreach (double value in values)
            {
                PdfNumberImpl number = new PdfRealNumberImpl(value);
                array.m_items.Add(number);
            }

            array.SetModified();
            return array;
        }

        /// <summary>
        /// The number is truncated toward zero, so 2.9 gives 2 and -1.5 gives -1. The default is
        /// used only when the item is not a number.
        /// </summary>
        public int GetOptionalInteger(int index, int defaultValue, ICore provider)
        {
            double? value = GetOptionalNumber(index, provider);
            if (value.HasValue)
                return (int)value.Value;

            return defaultValue;
        }

        public double? GetOptionalNumber(int index, ICore provider)
        {
            PdfObjectImpl obj = this[index];
            PdfNumberImpl number = provider.GetNumber(obj);
            // A null from the provider's GetNumber means the item is not usable as a number, so
            // the result is null rather than a value.
            if (number != null)
                return number.RealValue;

            return null;
        }

        public string GetRequiredName(int index, string errorMessage, ICore provider)
        {
            PdfNameImpl name = provider.GetName(this[index]);
            if (name == null)
                throw new PdfException(errorMessage);

            return name.Value;
        }

        public double GetRequiredNumber(int index, ICore provider)
        {
            double? value = GetOptionalNumber(index, provider);
            if (!value.HasValue)
                throw new UnexpectedStructureException(UnexpectedStructureMessage);

            return value.Value;
        }

        public IEnumerator<PdfObjectImpl> GetEnumerator()
        {
            return new ObjectsEnumerator(m_items.GetEnumerator());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override PdfObjectImpl Clone(CopiedIndirectObjects copiedObjects)
        {
            PdfArrayImpl copy = new PdfArrayImpl();
            // The copy is registered under this object's ID before its items are copied, so the
            // registry already holds it while the items are processed.
            if (Indirect)
                copiedObjects.Add(ID, copy);

            copy.m_itemsPerLine = m_itemsPerLine;
            for (int i = 0; i < m_items.Count; i++)
            {
                // Each item is resolved to its direct object in the source document, then copied
                // or taken from the registry. It is stored through ToIndirectIfPossible, like
                // items added by Add.
                PdfObjectImpl direct = copiedObjects.Source.GetDirectObject(m_items[i]);
                PdfObjectImpl item = ObjectUtils.ToIndirectIfPossible(copiedObjects.GetOrCopy<PdfObjectImpl>(direct));
                copy.m_items.Add(item);
                copy.SetParentForObject(item);
            }

            copy.SetModified();
            return copy;
        }

        public double GetReal(int index, ICore provider)
        {
            PdfNumberImpl number = provider.GetNumber(this[index]);
            // NaN marks an item that is not a number, so ToRectangle and ToMatrix do not throw on
            // such an entry.
            return number != null ? number.RealValue : double.NaN;
        }

        public override void GetIndirectReferences(IndirectObjects refs)
        {
            ObjectUtils.GetIndirectReferences(m_items, refs);
        }

        public override int CalculateHashCode(ICore provider)
        {
            // Each item's hash is folded in order, so the same items in a different order usually
            // hash differently. An empty array hashes to 17.
            int hash = 17;
            foreach (PdfObjectImpl item in m_items)
                hash = UpdateHashCodeWithObjectHasCode(provider, hash, item);

            return hash;
        }

        public override void Write(SaveContext context)
        {
            context.Stream.Write(StringBytes.LeftSquareBracketAndSpace, 0, StringBytes.LeftSquareBracketAndSpace.Length);
            for (int i = 0; i < m_items.Count; i++)
            {
                if (context.WithFormatting)
                {
                    // For example, with itemsPerLine 2 and items a, b, c, the output is "[ ", a
                    // newline, "a b ", a newline, "c ", a newline, then "]". Every item, the last
                    // one included, is followed by a space.
                    if (m_itemsPerLine > 0 && i % m_itemsPerLine == 0)
                        context.Stream.WriteByte((byte)'\n');
                }

                PdfObjectImpl item = ObjectUtils.ToIndirectIfPossible(m_items[i]);
                item.Write(context);
                context.Stream.WriteByte((byte)' ');
            }

            if (context.WithFormatting)
            {
                if (m_itemsPerLine > 0)
                    context.Stream.WriteByte((byte)'\n');
            }

            context.Stream.WriteByte((byte)']');
        }

        public void AddNumber(int value)
        {
            Add(new PdfIntNumberImpl(value));
        }

        public void AddReal(double value)
        {
            Add(new PdfRealNumberImpl(value));
        }

        public void AddString(string value)
        {
            Add(new PdfStringImpl(value));
        }

        public void AddName(string value)
        {
            Add(PdfNameImpl.CreateFromRawValue(value));
        }

        public void Add(PdfObjectImpl obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj", "obj cannot be a null reference (Nothing in Visual Basic).");

            // The count is checked before insertion, so the list never grows past MaxItemCount
            // through Add.
            if (m_items.Count >= MaxItemCount)
                throw new InvalidOperationException();

            PdfObjectImpl item = ObjectUtils.ToIndirectIfPossible(obj);
            m_items.Add(item);
            MarkSelfAndObject(item);
        }

        public void Insert(PdfObjectImpl obj, int position)
        {
            if (obj == null)
                throw new ArgumentNullException("obj", "obj cannot be a null reference (Nothing in Visual Basic).");

            if (m_items.Count >= MaxItemCount)
                throw new InvalidOperationException();

            PdfObjectImpl item = ObjectUtils.ToIndirectIfPossible(obj);
            m_items.Insert(position, item);
            MarkSelfAndObject(item);
        }

        public void SetAt(PdfObjectImpl obj, int index)
        {
            // The insert pushes the old item from index to index + 1, and the removal then drops
            // it there. For example, with [a b c], SetAt(x, 1) first gives [a x b c] and then [a x
            // c].
            Insert(obj, index++);
            RemoveAt(index);
        }

        public void RemoveAt(int index)
        {
            // An index past the end is ignored, without an error and without marking the array
            // modified.
            if (index >= m_items.Count)
                return;

            m_items.RemoveAt(index);
            SetModified();
        }

        public int IndexOf(ICore provider, PdfObjectImpl obj)
        {
            for (int i = 0; i < m_items.Count; i++)
            {
                // Items are resolved through the provider before comparison, so a stored reference
                // matches obj when the object it points to is equal. The first match wins, and -1
                // means none was found.
                PdfObjectImpl direct = provider.GetDirectObject(m_items[i]);
                if (direct.IsEqualTo(obj))
                    return i;
            }

            return -1;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[ ");
            foreach (PdfObjectImpl item in m_items)
            {
                PdfObjectImpl obj = ObjectUtils.ToIndirectIfPossible(item);
                sb.Append(obj);
                sb.Append(" ");
            }

            sb.Append("]");
            return sb.ToString();
        }

        public PdfBox ToRectangle(ICore provider)
        {
            // Items are read as left, bottom, right, top, the order FromRectangle and FromBox
            // write them in. A non-number entry becomes NaN instead of throwing.
            if (Count != 4)
                throw new InvalidCastException();

            double left = GetReal(0, provider);
            double bottom = GetReal(1, provider);
            double right = GetReal(2, provider);
            double top = GetReal(3, provider);
            return new PdfBox(left, top, right, bottom);
        }

        public PdfMatrix ToMatrix(ICore provider)
        {
            // The six items are read in the order FromMatrix writes them: M11, M12, M21, M22,
            // OffsetX, OffsetY.
            if (Count != 6)
                throw new InvalidCastException();

            double m11 = GetReal(0, provider);
            double m12 = GetReal(1, provider);
            double m21 = GetReal(2, provider);
            double m22 = GetReal(3, provider);
            double offsetX = GetReal(4, provider);
            double offsetY = GetReal(5, provider);
            return new PdfMatrix(m11, m12, m21, m22, offsetX, offsetY);
        }

        public double[] ToDoubles(ICore provider)
        {
            double[] values = new double[Count];
            for (int i = 0; i < Count; i++)
                values[i] = GetRequiredNumber(i, provider);

            return values;
        }

        public bool[] ToBooleans(ICore provider)
        {
            bool[] values = new bool[Count];
            for (int i = 0; i < Count; i++)
            {
                PdfBooleanImpl value = provider.GetBool(this[i]);
                // Every item must be a boolean to the provider; a single other item throws, and no
                // partial result is returned.
                if (value == null)
                    throw new UnexpectedStructureException(UnexpectedStructureMessage);

                values[i] = value.Value;
            }

            return values;
        }

        public void Clear()
        {
            m_items.Clear();
            SetModified();
        }

        protected override bool isEqualToImpl(PdfObjectImpl other)
        {
            // Items are compared in order, references by the object they point to.
            return ObjectUtils.AreEqual(this, other);
        }
    }
}
