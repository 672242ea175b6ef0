/*
 * Represents a number read by the parser and kept as its raw byte text. It decides once, at
 * construction, whether the number is real or integer by looking for a dot. It converts to long or
 * double only when asked, through StringUtils. Write and ToString emit the stored bytes unchanged,
 * so the number keeps its original spelling when saved.
 */
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Core;
using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.Pdf.Internal.Objects
{
	/// <summary>
	/// Describes number object which was getted from reader.
	/// </summary>
	internal sealed class PdfParsedNumberImpl : PdfNumberImpl
	{
		private bool m_isReal;
		private byte[] m_rawBytes;

		public PdfParsedNumberImpl(byte[] bytes)
		{
			// A number counts as real only if its bytes contain a dot: "5" is an integer, while
			// "5." and ".5" are real.
			m_isReal = isReal(bytes);
			m_rawBytes = bytes;
		}

		public override bool IsParsed
		{
			get { return true; }
		}

		public override bool IsInteger
		{
			get { return !m_isReal; }
		}

		public override bool IsReal
		{
			get { return m_isReal; }
		}

		public override long IntValue
		{
			get
			{
				// A real value is truncated toward zero, so "-2.7" gives -2.
				if (m_isReal)
					return (long)RealValue;

				return StringUtils.BytesToLong(m_rawBytes, 0, m_rawBytes.Length);
			}
		}

		public override double RealValue
		{
			get
			{
				if (m_isReal)
					return StringUtils.BytesToDouble(m_rawBytes, 0, m_rawBytes.Length);

				return IntValue;
			}
		}

		public override int GetHashCode()
		{
			if (m_isReal)
				return RealValue.GetHashCode();

			return IntValue.GetHashCode();
		}

		public override PdfObjectImpl Clone(CopiedIndirectObjects copiedObjects)
		{
			PdfParsedNumberImpl obj = new PdfParsedNumberImpl(m_rawBytes);
			if (Indirect && copiedObjects != null)
				copiedObjects.Add(ID, obj);

			return obj;
		}

		public override void Write(SaveContext context)
		{
			context.Stream.Write(m_rawBytes, 0, m_rawBytes.Length);
		}

		public override string ToString()
		{
			return StringUtils.Latin1Encoding.GetString(m_rawBytes);
		}

		protected override bool isEqualToImpl(PdfObjectImpl other)
		{
			PdfNumberImpl otherNumber = other as PdfNumberImpl;
			// Two parsed numbers are compared by raw bytes, so "1.0" and "1.00" are unequal
			// although their values match. Against other number types, both must be the same kind,
			// and then their values are compared numerically.
			if (otherNumber.IsParsed)
                return Utils.AreEqual(m_rawBytes, 0, ((PdfParsedNumberImpl)otherNumber).m_rawBytes, 0);

			if (m_isReal)
			{
				if (otherNumber.IsReal)
					return RealValue == otherNumber.RealValue;

				return false;
			}

			if (otherNumber.IsReal)
				return false;

			return IntValue == otherNumber.IntValue;
		}

		private static bool isReal(byte[] bytes)
		{
			for (int i = 0; i < bytes.Length; ++i)
			{
				if (bytes[i] == StringBytes.Dot)
					return true;
			}

			return false;
		}
	}
}
