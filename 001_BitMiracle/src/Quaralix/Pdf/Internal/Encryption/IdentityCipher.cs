using System;

namespace BitMiracle.Quaralix.Pdf.Internal.Encryption
{
	/// <summary>
	/// The cipher of the Identity crypt filter: returns a copy of the data.
	/// </summary>
	internal sealed partial class IdentityCipher : ICipher
	{
		public void Init(byte[] key, int keyLength)
		{
		}

		public byte[] Encrypt(byte[] src, long offset, long len)
		{
			return copy(src, offset, len);
		}

		public byte[] Decrypt(byte[] src, long offset, long len)
		{
			return copy(src, offset, len);
		}

		private static byte[] copy(byte[] src, long offset, long len)
		{
			byte[] result = new byte[len];
			Array.Copy(src, offset, result, 0, len);
			return result;
		}
	}
}
