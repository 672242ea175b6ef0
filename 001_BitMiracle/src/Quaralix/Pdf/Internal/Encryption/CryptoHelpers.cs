using System;
using System.Security.Cryptography;

namespace BitMiracle.Quaralix.Pdf.Internal.Encryption
{
	/// <summary>
	/// Hashes, random bytes and ciphers shared by the encryption algorithms.
	/// </summary>
	internal static partial class CryptoHelpers
	{
		public static byte[] GenerateRandomBytes(int count)
		{
			byte[] result = new byte[count];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
				rng.GetBytes(result);

			return result;
		}

		/// <summary>
		/// Creates an AES cipher whose key size follows the length of <paramref name="key"/>
		/// (16, 24 or 32 bytes).
		/// </summary>
		public static SymmetricAlgorithm CreateAesCipher(byte[] key, CipherMode mode, PaddingMode padding, byte[] iv)
		{
			Aes aes = Aes.Create();
			aes.KeySize = key.Length * 8;
			aes.BlockSize = 128;
			aes.Mode = mode;
			aes.Padding = padding;
			aes.Key = key;
			aes.IV = iv;
			return aes;
		}

		public static byte[] ComputeMd5(params byte[][] parts)
		{
			using (MD5 md5 = MD5.Create())
			{
				foreach (byte[] part in parts)
					md5.TransformBlock(part, 0, part.Length, null, 0);

				md5.TransformFinalBlock(new byte[0], 0, 0);
				return md5.Hash;
			}
		}

		/// <summary>
		/// Computes the 32-byte hash of the security handler revision 6 (PDF 2.0, 7.6.4.3.4
		/// Algorithm 2.B) over the password, <paramref name="saltLength"/> bytes of
		/// <paramref name="salt"/> from <paramref name="saltOffset"/>, and the 48-byte U string
		/// for owner hashes.
		/// </summary>
		public static byte[] ComputeSha256Hash(byte[] password, byte[] salt, int saltOffset, int saltLength, byte[] userKey = null)
		{
			byte[] u = userKey ?? new byte[0];
			if (u.Length > 48)
			{
				byte[] trimmed = new byte[48];
				Buffer.BlockCopy(u, 0, trimmed, 0, 48);
				u = trimmed;
			}

			byte[] k;
			using (SHA256 sha256 = SHA256.Create())
			{
				sha256.TransformBlock(password, 0, password.Length, null, 0);
				sha256.TransformBlock(salt, saltOffset, saltLength, null, 0);
				sha256.TransformFinalBlock(u, 0, u.Length);
				k = sha256.Hash;
			}

			using (SHA256 sha256 = SHA256.Create())
			using (SHA384 sha384 = SHA384.Create())
			using (SHA512 sha512 = SHA512.Create())
			{
				for (int round = 0; ; round++)
				{
					// K1 is 64 copies of password + K + U.
					int sequenceLength = password.Length + k.Length + u.Length;
					byte[] k1 = new byte[sequenceLength * 64];
					Buffer.BlockCopy(password, 0, k1, 0, password.Length);
					Buffer.BlockCopy(k, 0, k1, password.Length, k.Length);
					Buffer.BlockCopy(u, 0, k1, password.Length + k.Length, u.Length);
					for (int i = 1; i < 64; i++)
						Buffer.BlockCopy(k1, 0, k1, i * sequenceLength, sequenceLength);

					byte[] aesKey = new byte[16];
					byte[] iv = new byte[16];
					Buffer.BlockCopy(k, 0, aesKey, 0, 16);
					Buffer.BlockCopy(k, 16, iv, 0, 16);

					byte[] e;
					using (SymmetricAlgorithm aes = CreateAesCipher(aesKey, CipherMode.CBC, PaddingMode.None, iv))
					using (ICryptoTransform encryptor = aes.CreateEncryptor())
						e = encryptor.TransformFinalBlock(k1, 0, k1.Length);

					// The first 16 bytes of E as a big-endian number, modulo 3, equal the sum of
					// those bytes modulo 3, since 256 mod 3 is 1.
					int sum = 0;
					for (int i = 0; i < 16; i++)
						sum += e[i];

					switch (sum % 3)
					{
						case 0:
							k = sha256.ComputeHash(e);
							break;
						case 1:
							k = sha384.ComputeHash(e);
							break;
						default:
							k = sha512.ComputeHash(e);
							break;
					}

					// At least 64 rounds; then go on while the last byte of E is greater than the
					// round number minus 32.
					if (round >= 63 && e[e.Length - 1] <= round - 31)
						break;
				}
			}

			byte[] result = new byte[32];
			Buffer.BlockCopy(k, 0, result, 0, 32);
			return result;
		}
	}
}
