/*
 * Holds a double-valued PDF number created in code. The value is range-checked against
 * Limit.MinReal and Limit.MaxReal when the object is built, and it is formatted through
 * StringUtils.RealToString when written or printed.
 */
using System;

using BitMiracle.Quaralix.Pdf.Internal.Core;
using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.Pdf.Internal.Objects
{
	internal sealed class PdfRealNumberImpl : PdfNumberImpl
	{
		private double m_realValue;

		public PdfRealNumberImpl(double value)
		{
			// An out-of-range value throws here, so the stored value stays within the limits for
			// the life of the object.
			if ((value < Limit.MinReal) || (value > Limit.MaxReal))
				throw new ArgumentOutOfRangeException("value");

			m_realValue = value;
		}

		public override bool IsInteger
		{
			get { return false; }
		}

		public override bool IsReal
		{
			get { return true; }
		}

		public override long IntValue
		{
			// The cast truncates toward zero: 3.9 gives 3 and -3.9 gives -3.
			get { return (long)m_realValue; }
		}

		public override double RealValue
		{
			get	{ return m_realValue; }
		}

		public override int GetHashCode()
		{
			return m_realValue.GetHashCode();
		}

		public override PdfObjectImpl Clone(CopiedIndirectObjects copiedObjects)
		{
			PdfNumberImpl obj = new PdfRealNumberImpl(m_realValue);
			if (Indirect && copiedObjects != null)
				copiedObjects.Add(ID, obj);

			return obj;
		}

		public override void Write(SaveContext context)
		{
			context.Stream.WriteAscii(
				StringUtils.RealToString(m_realValue, false));
		}

		public override string ToString()
		{
			return StringUtils.RealToString(m_realValue);
		}

		protected override bool isEqualToImpl(PdfObjectImpl other)
		{
			PdfNumberImpl otherNumber = other as PdfNumberImpl;
			// A number reporting IsInteger is unequal even when the value matches, so 2.0 here
			// does not equal an integer 2.
			if (otherNumber.IsInteger)
				return false;

			return m_realValue == otherNumber.RealValue;
		}
	}
}
