using System;

namespace BitMiracle.Quaralix.Pdf.Internal.Encryption
{
	/// <summary>
	/// The algorithms of the standard security handler for revisions 2, 3 and 4 (PDF32000:2008
	/// s7.6.3): the file key from the user password, the owner password check and the O and U
	/// values.
	/// </summary>
	internal static partial class StandardAlgorithms
	{
		/// <summary>
		/// The 32-byte string that pads or replaces passwords (Algorithm 2, step a).
		/// </summary>
		private static readonly byte[] PasswordPadding =
		{
			0x28, 0xBF, 0x4E, 0x5E, 0x4E, 0x75, 0x8A, 0x41, 0x64, 0x00, 0x4E, 0x56, 0xFF, 0xFA, 0x01, 0x08,
			0x2E, 0x2E, 0x00, 0xB6, 0xD0, 0x68, 0x3E, 0x80, 0x2F, 0x0C, 0xA9, 0xFE, 0x64, 0x53, 0x69, 0x7A
		};

		private static readonly byte[] AesSalt = { 0x73, 0x41, 0x6C, 0x54 }; // "sAlT"

		/// <summary>
		/// Returns the file key when <paramref name="password"/> is the owner or the user
		/// password, or null when it is neither.
		/// </summary>
		/// <remarks>The owner password is tried first: its check yields the user password, which
		/// then gives the key.</remarks>
		public static byte[] Authenticate(string password, byte[] o, byte[] u, uint permissions,
			byte[] fileId, int revision, int keyLength, bool encryptMetadata)
		{
			byte[] passwordBytes = GetPasswordBytes(password);

			byte[] userPassword = RecoverUserPassword(passwordBytes, o, revision, keyLength);
			byte[] key = authenticateUser(userPassword, o, u, permissions, fileId, revision, keyLength, encryptMetadata);
			if (key != null)
				return key;

			return authenticateUser(passwordBytes, o, u, permissions, fileId, revision, keyLength, encryptMetadata);
		}

		/// <summary>
		/// Algorithm 2: computes the file key from the user password.
		/// </summary>
		public static byte[] ComputeFileKey(byte[] userPassword, byte[] o, uint permissions, byte[] fileId,
			int revision, int keyLength, bool encryptMetadata)
		{
			byte[] p =
			{
				(byte)permissions, (byte)(permissions >> 8), (byte)(permissions >> 16), (byte)(permissions >> 24)
			};

			byte[] o32 = new byte[32];
			Buffer.BlockCopy(o, 0, o32, 0, Math.Min(32, o.Length));

			byte[] hash;
			if (revision >= 4 && !encryptMetadata)
				hash = CryptoHelpers.ComputeMd5(pad(userPassword), o32, p, fileId ?? new byte[0], new byte[] { 0xFF, 0xFF, 0xFF, 0xFF });
			else
				hash = CryptoHelpers.ComputeMd5(pad(userPassword), o32, p, fileId ?? new byte[0]);

			int n = revision == 2 ? 5 : keyLength;
			if (revision >= 3)
			{
				byte[] part = new byte[n];
				for (int i = 0; i < 50; i++)
				{
					Buffer.BlockCopy(hash, 0, part, 0, n);
					hash = CryptoHelpers.ComputeMd5(part);
				}
			}

			byte[] key = new byte[n];
			Buffer.BlockCopy(hash, 0, key, 0, n);
			return key;
		}

		/// <summary>
		/// Algorithm 3: computes the O value from the owner password (or, when it is empty, the
		/// user password).
		/// </summary>
		public static byte[] ComputeOwnerValue(byte[] ownerPassword, byte[] userPassword, int revision, int keyLength)
		{
			byte[] rc4Key = computeOwnerKey(ownerPassword.Length > 0 ? ownerPassword : userPassword, revision, keyLength);

			// Revision 2 encrypts once; later revisions 20 times, with the key XORed with 0 to 19.
			byte[] result = pad(userPassword);
			Rc4Cipher rc4 = new Rc4Cipher();
			for (int i = 0; i <= (revision == 2 ? 0 : 19); i++)
			{
				rc4.Init(xorKey(rc4Key, i), rc4Key.Length);
				rc4.Process(result);
			}

			return result;
		}

		/// <summary>
		/// Algorithms 4 and 5: computes the U value from the file key.
		/// </summary>
		public static byte[] ComputeUserValue(byte[] fileKey, byte[] fileId, int revision)
		{
			Rc4Cipher rc4 = new Rc4Cipher();
			if (revision == 2)
			{
				byte[] u = (byte[])PasswordPadding.Clone();
				rc4.Init(fileKey, fileKey.Length);
				rc4.Process(u);
				return u;
			}

			byte[] hash = CryptoHelpers.ComputeMd5(PasswordPadding, fileId ?? new byte[0]);
			for (int i = 0; i <= 19; i++)
			{
				rc4.Init(xorKey(fileKey, i), fileKey.Length);
				rc4.Process(hash);
			}

			// The 16 bytes are followed by 16 arbitrary bytes; the padding string is used.
			byte[] result = new byte[32];
			Buffer.BlockCopy(hash, 0, result, 0, 16);
			Buffer.BlockCopy(PasswordPadding, 0, result, 16, 16);
			return result;
		}

		/// <summary>
		/// Algorithm 7, steps a to c: decrypts the O value with the key made from the given owner
		/// password, which gives the padded user password when the owner password is right.
		/// </summary>
		public static byte[] RecoverUserPassword(byte[] ownerPassword, byte[] o, int revision, int keyLength)
		{
			byte[] rc4Key = computeOwnerKey(ownerPassword, revision, keyLength);

			byte[] result = new byte[32];
			Buffer.BlockCopy(o, 0, result, 0, Math.Min(32, o.Length));
			Rc4Cipher rc4 = new Rc4Cipher();
			for (int i = (revision == 2 ? 0 : 19); i >= 0; i--)
			{
				rc4.Init(xorKey(rc4Key, i), rc4Key.Length);
				rc4.Process(result);
			}

			return result;
		}

		/// <summary>
		/// Algorithm 1: the key of one object's strings and streams.
		/// </summary>
		public static byte[] ComputeObjectKey(byte[] fileKey, int objectId, int generation, bool aes)
		{
			byte[] extra = new byte[aes ? 9 : 5];
			extra[0] = (byte)objectId;
			extra[1] = (byte)(objectId >> 8);
			extra[2] = (byte)(objectId >> 16);
			extra[3] = (byte)generation;
			extra[4] = (byte)(generation >> 8);
			if (aes)
				Buffer.BlockCopy(AesSalt, 0, extra, 5, 4);

			byte[] hash = CryptoHelpers.ComputeMd5(fileKey, extra);
			int n = Math.Min(fileKey.Length + 5, 16);
			byte[] key = new byte[n];
			Buffer.BlockCopy(hash, 0, key, 0, n);
			return key;
		}

		/// <summary>
		/// Passwords of revisions 2 to 4 are PDFDocEncoding strings of at most 32 bytes; Latin-1
		/// is used, which matches it for the printable characters.
		/// </summary>
		public static byte[] GetPasswordBytes(string password)
		{
			if (string.IsNullOrEmpty(password))
				return new byte[0];

			byte[] bytes = new byte[Math.Min(32, password.Length)];
			for (int i = 0; i < bytes.Length; i++)
			{
				char c = password[i];
				bytes[i] = c < 256 ? (byte)c : (byte)'?';
			}

			return bytes;
		}

		/// <summary>
		/// Algorithm 6: returns the file key when <paramref name="userPassword"/> (padded or not)
		/// is the user password, otherwise null.
		/// </summary>
		private static byte[] authenticateUser(byte[] userPassword, byte[] o, byte[] u, uint permissions,
			byte[] fileId, int revision, int keyLength, bool encryptMetadata)
		{
			byte[] key = ComputeFileKey(userPassword, o, permissions, fileId, revision, keyLength, encryptMetadata);
			byte[] expected = ComputeUserValue(key, fileId, revision);

			// Revision 2 compares all 32 bytes; later revisions only the first 16.
			int count = revision == 2 ? 32 : 16;
			return Utils.ArePartiallyEqual(expected, u, count) ? key : null;
		}

		/// <summary>
		/// Algorithm 3, steps a to d: the RC4 key made from the owner password.
		/// </summary>
		private static byte[] computeOwnerKey(byte[] ownerPassword, int revision, int keyLength)
		{
			byte[] hash = CryptoHelpers.ComputeMd5(pad(ownerPassword));
			if (revision >= 3)
			{
				for (int i = 0; i < 50; i++)
					hash = CryptoHelpers.ComputeMd5(hash);
			}

			int n = revision == 2 ? 5 : keyLength;
			byte[] key = new byte[n];
			Buffer.BlockCopy(hash, 0, key, 0, n);
			return key;
		}

		private static byte[] pad(byte[] password)
		{
			byte[] result = new byte[32];
			int count = Math.Min(32, password.Length);
			Buffer.BlockCopy(password, 0, result, 0, count);
			Buffer.BlockCopy(PasswordPadding, 0, result, count, 32 - count);
			return result;
		}

		private static byte[] xorKey(byte[] key, int value)
		{
			byte[] result = new byte[key.Length];
			for (int i = 0; i < key.Length; i++)
				result[i] = (byte)(key[i] ^ value);

			return result;
		}
	}
}
