using System;

using BitMiracle.Quaralix.Pdf.Internal.Core;

namespace BitMiracle.Quaralix.Pdf.Internal.Objects
{
	/// <summary>
	/// It is a some analog of "void" object and it is used for optimizations.
	/// Many properties of PdfDirectObject in case of error return that NULL value.
	/// </summary>
	/// <example>
	/// All properties of PdfDirectObject(PdfNull) will return empty values.
	/// </example>
	internal class PdfNullImpl : PdfObjectImpl
	{
		/// <summary>
		/// Null objects are returned in place of missing or invalid values, so callers can test
		/// IsNull instead of checking for null references.
		/// </summary>
		public override bool IsNull
		{
			get { return true; }
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current object.
		/// </returns>
		public override int GetHashCode()
		{
			// Every instance hashes the same, consistent with isEqualToImpl treating all nulls as
			// equal.
			return ToString().GetHashCode();
		}

		/// <summary>
		/// Clones this object.
		/// </summary>
		/// <param name="copiedObjects">The copied indirect objects.</param>
		/// <returns>
		/// A shallow copy of this instance.
		/// </returns>
		public override PdfObjectImpl Clone(CopiedIndirectObjects copiedObjects)
		{
			// A fresh instance is created so an indirect clone can carry its own id in the target
			// document.
			PdfNullImpl obj = new PdfNullImpl();
			if (Indirect && copiedObjects != null)
				copiedObjects.Add(ID, obj);

			return obj;
		}

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this object.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String" /> that represents this object.
		/// </returns>
		public override string ToString()
		{
			return "null";
		}

		public override void Write(SaveContext context)
		{
			byte[] nullBytes = StringBytes.Null;
			context.Stream.Write(nullBytes, 0, nullBytes.Length);
		}

		protected override bool isEqualToImpl(PdfObjectImpl other)
		{
			// IsEqualTo has already checked the types match, so any two null objects are equal.
			return true;
		}
	}
}
