using System;
using System.Globalization;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Core;
using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.Pdf.Internal.Objects
{
	/// <summary>
	/// A name may be preceded with pound ('#') character in literal form. Such characters is encoded 
	/// in name object. See PDF spec 1.7 paragraph 3.2.4 for more info.
	/// </summary>
	internal class PdfNameImpl : PdfObjectImpl
	{
		/// <summary>
		/// Decoded name text, with #xx escapes replaced; computed lazily from m_rawBytes when the
		/// name was built from parser bytes.
		/// </summary>
		private string m_value;
		/// <summary>
		/// Bytes as they appeared after the slash; when set, Write emits them verbatim so a parsed
		/// name round-trips unchanged.
		/// </summary>
		private byte[] m_rawBytes;

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfNameImpl"/> class.
		/// It's used for cloning.
		/// </summary>
		public PdfNameImpl(PdfNameImpl name)
		{
			// Shares the raw byte array rather than copying it; nothing in this class mutates it
			// after construction.
			m_value = name.m_value;
			m_rawBytes = name.m_rawBytes;
		}

		private PdfNameImpl(byte[] bytes)
		{
			if (bytes == null)
				throw new ArgumentNullException("bytes");

			m_rawBytes = bytes;
		}

		/// <summary>
		/// replaceEscaped is false for raw values, so a '#' in them stays literal and is escaped
		/// again on write.
		/// </summary>
		private PdfNameImpl(string value, bool replaceEscaped)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			m_value = value;
			if (replaceEscaped)
				replaceEscapedCharacters();
		}

		public override bool IsName
		{
			get { return true; }
		}

		public string Value
		{
			get
			{
				// First access decodes the raw bytes as Latin-1 (one char per byte), then resolves
				// #xx escapes; later calls reuse the cached string.
				if (m_value == null)
				{
					m_value = StringUtils.Latin1Encoding.GetString(m_rawBytes);
					replaceEscapedCharacters();
				}

				return m_value;
			}
		}

		/// <summary>
		/// Returns name from given raw bytes.
		/// </summary>
		/// <param name="bytes">The raw bytes.</param>
		/// <returns>PdfName instance with given bytes</returns>
		/// <remarks>
		/// This method is called from parser. Output bytes will be frequently efficient.
		/// </remarks>
		public static PdfNameImpl CreateFromName(byte[] bytes)
		{
			return new PdfNameImpl(bytes);
		}

		/// <summary>
		/// Returns name from given string value.
		/// </summary>
		/// <param name="value">The string value.</param>
		/// <returns></returns>
		/// <remarks><paramref name="value"/> may be preceded with pound ('#') character in literal form.</remarks>
		public static PdfNameImpl CreateFromName(string value)
		{
			return new PdfNameImpl(value, true);
		}

		/// <summary>
		/// Returns name from given raw string value.
		/// </summary>
		/// <param name="value">The string value.</param>
		/// <returns></returns>
		/// <remarks><paramref name="value"/> will be used as is.</remarks>
		public static PdfNameImpl CreateFromRawValue(string value)
		{
			return new PdfNameImpl(value, false);
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current object.
		/// </returns>
		public override int GetHashCode()
		{
			int hash = 17;
			hash = hash * 23 + '/'.GetHashCode();
			// Hashes the decoded Value, so two names whose raw bytes differ only in escaping still
			// land in the same bucket, matching the Value fallback in isEqualToImpl.
			hash = hash * 23 + Value.GetHashCode();

			return hash;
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
			PdfNameImpl obj = new PdfNameImpl(this);
			if (Indirect && copiedObjects != null)
				copiedObjects.Add(ID, obj);

			return obj;
		}

		/// <summary>
		/// Writes this object to specified save context.
		/// </summary>
		/// <param name="context">The save context.</param>
		public override void Write(SaveContext context)
		{
			context.Stream.WriteByte(StringBytes.ForwardSlash);

			// Raw bytes win over Value, so a name built from raw bytes is written exactly as read,
			// with no re-escaping.
			if (m_rawBytes != null)
				context.Stream.Write(m_rawBytes, 0, m_rawBytes.Length);
			else
				context.Stream.WriteAscii(StringUtils.ToEscapeName(Value));
		}

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String" /> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			return ("/" + Value);
		}

		protected override bool isEqualToImpl(PdfObjectImpl other)
		{
			PdfNameImpl otherName = other as PdfNameImpl;

			// Byte comparison is used only when both sides are parsed; otherwise the decoded
			// values are compared, so "/A#20B" equals a name created from "A B".
			if (m_rawBytes != null && otherName.m_rawBytes != null)
				return Utils.AreEqual(m_rawBytes, 0, otherName.m_rawBytes, 0);

			return Value == otherName.Value;
		}

		private void replaceEscapedCharacters()
		{
			int charOffset = 0;
			while (charOffset < m_value.Length)
			{
				int pound = m_value.IndexOf('#', charOffset);
				// Needs two characters after '#'; for a length-5 value the last usable '#' index
				// is 2 (5 - 2 - 1). A trailing '#' or '#x' ends decoding and is kept as is.
				if (-1 == pound || pound > (m_value.Length - 2 - 1))
					return;

				string hex = m_value.Substring(pound + 1, 2);
				int encodedChar;
				bool result = Int32.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out encodedChar);
				// The first non-hex pair stops all further decoding, so escapes after it are left
				// untouched.
				if (!result)
					return;

				string decodedChar = ((char)encodedChar).ToString(CultureInfo.InvariantCulture);
				m_value = m_value.Remove(pound, 3).Insert(pound, decodedChar);
				// Resumes scanning after the inserted character, so a decoded '#' (from "#23") is
				// not treated as the start of a new escape.
				charOffset = pound + decodedChar.Length;
			}
		}
	}
}
