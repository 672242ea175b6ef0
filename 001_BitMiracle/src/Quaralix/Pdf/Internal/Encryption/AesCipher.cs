using System;
using System.Security.Cryptography;

namespace BitMiracle.Quaralix.Pdf.Internal.Encryption
{
	/// <summary>
	/// AES in CBC mode as PDF uses it (crypt filters AESV2 and AESV3): the encrypted data starts
	/// with the 16-byte initialization vector and is padded as in PKCS#7.
	/// </summary>
	internal sealed partial class AesCipher : ICipher
	{
		private const int BlockSize = 16;

		private byte[] m_key;

		public void Init(byte[] key, int keyLength)
		{
			m_key = new byte[keyLength];
			Buffer.BlockCopy(key, 0, m_key, 0, keyLength);
		}

		public byte[] Encrypt(byte[] src, long offset, long len)
		{
			byte[] iv = CryptoHelpers.GenerateRandomBytes(BlockSize);
			using (SymmetricAlgorithm aes = CryptoHelpers.CreateAesCipher(m_key, CipherMode.CBC, PaddingMode.PKCS7, iv))
			using (ICryptoTransform encryptor = aes.CreateEncryptor())
			{
				byte[] encrypted = encryptor.TransformFinalBlock(src, (int)offset, (int)len);
				return StringUtils.Concat(iv, encrypted);
			}
		}

		/// <remarks>
		/// Damaged data is decrypted as far as it goes: a tail shorter than a block is dropped, and
		/// padding that is not valid is kept as data.
		/// </remarks>
		public byte[] Decrypt(byte[] src, long offset, long len)
		{
			if (len < 2 * BlockSize)
				return new byte[0];

			byte[] iv = new byte[BlockSize];
			Buffer.BlockCopy(src, (int)offset, iv, 0, BlockSize);

			int dataLength = (int)(len - BlockSize);
			dataLength -= dataLength % BlockSize;

			byte[] decrypted;
			using (SymmetricAlgorithm aes = CryptoHelpers.CreateAesCipher(m_key, CipherMode.CBC, PaddingMode.None, iv))
			using (ICryptoTransform decryptor = aes.CreateDecryptor())
				decrypted = decryptor.TransformFinalBlock(src, (int)offset + BlockSize, dataLength);

			int padding = decrypted[decrypted.Length - 1];
			if (padding < 1 || padding > BlockSize)
				return decrypted;

			for (int i = decrypted.Length - padding; i < decrypted.Length; i++)
			{
				if (decrypted[i] != padding)
					return decrypted;
			}

			byte[] result = new byte[decrypted.Length - padding];
			Buffer.BlockCopy(decrypted, 0, result, 0, result.Length);
			return result;
		}
	}
}
