/*
 * Defines the stream members that BytesWrapper and StreamWrapper implement, plus text writing
 * helpers built on Write.
 */
using System;
using System.IO;
using System.Text;

namespace BitMiracle.Quaralix.Streams
{
	abstract class VirtualStream
	{
		/// <summary>
		/// Each char becomes one byte; chars outside Latin-1 become the encoding's replacement
		/// byte.
		/// </summary>
		private static readonly Encoding Latin1 = Encoding.GetEncoding("Latin1");

		protected VirtualStream()
		{
		}

		public abstract Boolean CanWrite { get; }
		public abstract Int64 Length { get; set; }
		public abstract Int64 Position { get; set; }

		public abstract Int64 Seek(Int64 offset, SeekOrigin loc);
		public abstract Byte[] GetBuffer();
		public abstract Byte[] ToArray();

		public abstract Int32 Read(Byte[] buffer, Int32 offset, Int32 count);
		public abstract Int32 ReadByte();

		public abstract void Write(Byte[] buffer, Int32 offset, Int32 count);
		public abstract void WriteByte(Byte value);
		public abstract void WriteTo(VirtualStream stream);
		public abstract void WriteTo(Stream stream);
		public abstract void WriteTo(String path);
		/// <summary>
		/// Chars from 128 to 255 are written as single bytes too, since the encoding is Latin-1.
		/// </summary>
		public void WriteAscii(String value)
		{
			Byte[] bytes = Latin1.GetBytes(value);
			Write(bytes, 0, bytes.Length);
		}

		public void WriteChars(Char[] chars)
		{
			Byte[] bytes = Latin1.GetBytes(chars);
			Write(bytes, 0, bytes.Length);
		}
	}
}
