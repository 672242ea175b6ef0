using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Text;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Encryption
{
	internal static class Aes256Algorithms
	{
		/// <summary>
		/// Tries the owner password check first and then the user check. If both match, the
		/// user-derived key is the one kept. Throws IncorrectPasswordException when neither
		/// matches.
		/// </summary>
		public static byte[] ComputeEncryptionKey(EncryptionDictionary encryptDict, string password)
		{
			byte[] oHash = encryptDict.GetPasswordHash("O");
			byte[] uHash = encryptDict.GetPasswordHash("U");
			// A stored hash is laid out as a 32-byte hash, an 8-byte validation salt at 32..40 and
			// an 8-byte key salt at 40..48. The indexing below relies on these lengths.
			if (oHash.Length < 48 || uHash.Length < 48)
				throw new UnexpectedStructureException("Owner and user hashes should have 48 bytes. Unexpected PDF structure. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us a file for review.");

			byte[] oEncrypted = encryptDict.GetPasswordHash("OE");
			byte[] uEncrypted = encryptDict.GetPasswordHash("UE");
			if (oEncrypted.Length < 32 || uEncrypted.Length < 32)
				throw new UnexpectedStructureException("OE and UE hashes should have 32 bytes. Unexpected PDF structure. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us a file for review.");

			// The key stays null unless a password check succeeds, and that null is what signals a
			// wrong password.
			byte[] key = null;
			byte[] passwordBytes = getPasswordBytes(password);

			byte[] oHashActual = CryptoHelpers.ComputeSha256Hash(passwordBytes, oHash, 32, 8, uHash);
			if (Utils.ArePartiallyEqual(oHashActual, oHash, 32))
			{
				/// 7.6.4.3.4 Algorithm 2.B: Retrieving the file encryption key from an encrypted document in R=6 using the owner password
				/// The owner password string is converted to Unicode using SASLprep [RFC-4013]; 
				///	the result of this operation is called the normalized password.
				/// Test the password against the owner validation salt; if this computation matches 
				///	the first 32 bytes of the O string, then the UTF-8 password is the owner password.
				/// Compute an intermediate key. This takes the computed hash (32-byte, 48-byte, or 64-byte) and 
				///	appends the 48-byte U string.
				/// Using the result of step 2.B.b as the key and the 32-byte O key string as the initialization vector, 
				/// decrypt the OE string using AES-256 in no-padding mode to obtain the file encryption key.
				key = computeEncryptionKey(passwordBytes, oHash, oEncrypted, uHash);
			}

			/// 7.6.4.3.4 Algorithm 2.A: Retrieving the file encryption key from an encrypted document in R=6 using the user password
			///		Validation Salt for computing the hash for comparison == [32...40), the 8 bytes following the 32-byte hash
			///	The user password string is first converted to Unicode using SASLprep [RFC-4013]; any
			///	processing failure in Unicode conversion (such as the use of unassigned code points) shall
			///	cause the string to be rejected. The result of this operation is called the normalized password.
			byte[] uHashActual = CryptoHelpers.ComputeSha256Hash(passwordBytes, uHash, 32, 8);
			/// Test the password against the user validation salt; if this computation matches the first 32
			/// bytes of the U string, then the UTF-8 password is the user password.
			if (Utils.ArePartiallyEqual(uHashActual, uHash, 32))
			{
				/// 7.6.4.3.4 Algorithm 2.A.b in R=6 using the user password
				///	Use the hash algorithm to compute the 32-byte hash of the 
				///	password concatenated with the Encrypted User Key Salt
				///	the Intermediate User Key for the user is its output, possibly with additional SASLprep data.
				/// Using the result of step as the key and an initialization vector of zero, 
				/// decrypt the 32-byte UE string using AES-256 in no-padding mode 
				/// to obtain the file encryption key
				key = computeEncryptionKey(passwordBytes, uHash, uEncrypted);
			}

			if (key == null)
				throw new IncorrectPasswordException("Password is incorrect.");

			// Even after a password matches, a key whose /Perms does not decrypt to the expected
			// bytes is rejected.
			validatePermissions(encryptDict, key);

			return key;
		}

		public static byte[] GenerateEncryptionKey()
		{
			// AES-256 needs a 32-byte file key.
			return CryptoHelpers.GenerateRandomBytes(32);
		}

		/// 7.6.4.3.3 Algorithm 8: Computing the encryption dictionary’s U (user password) and UE (user encryption) values
		public static byte[] SetUserPassword(PdfDictionaryImpl encryptDict, string userPassword, byte[] encryptionKey)
		{
			// Returns the 48-byte U value, which SetOwnerPassword needs as its u argument, so the
			// user password must be set first.
			byte[] passwordBytes = getPasswordBytes(userPassword);

			//	the Validation Salt and the Key Salt (8 bytes each) consisting of random data
			byte[] userValidationAndKeySalt = CryptoHelpers.GenerateRandomBytes(16);

			/// The 48-byte string consisting of the 32-byte hash followed by the Validation Salt followed by
			///	the Key Salt is stored as the U key, completing the computation of U.
			byte[] u;
			{
				// The hash uses bytes 0..8 of the 16 random bytes, which are the validation salt.
				byte[] uHash = CryptoHelpers.ComputeSha256Hash(passwordBytes, userValidationAndKeySalt, 0, 8);
				u = StringUtils.Concat(uHash, userValidationAndKeySalt);
				// step a
				encryptDict.Add("U", PdfStringImpl.CreateHexString(u));
			}

			/// 7.6.4.3.3 Algorithm 8: step d. and e.
			///	The UTF-8 encoded password is concatenated with the User Key Salt. 
			///	Calculate the 32-byte hash over that combination 
			///	Use the result of step d as the AES key with an initialization vector of zero
			///	to encrypt the computed encryption key 
			byte[] userIntermediateKey = CryptoHelpers.ComputeSha256Hash(passwordBytes, userValidationAndKeySalt, 8, 8);
			// Encrypting the 32-byte key works with no padding because it is exactly two AES
			// blocks.
			using (SymmetricAlgorithm aes = CryptoHelpers.CreateAesCipher(userIntermediateKey, CipherMode.CBC, PaddingMode.None, new byte[16]))
			{
				ICryptoTransform encryptor = aes.CreateEncryptor();
				byte[] ue = encryptor.TransformFinalBlock(encryptionKey, 0, encryptionKey.Length);
				encryptDict.Add("UE", PdfStringImpl.CreateHexString(ue));
			}

			return u;
		}

		/// 7.6.4.3.3 Algorithm 9: Computing the encryption dictionary’s O (owner password) and OE (owner encryption) values for revision 6
		public static void SetOwnerPassword(PdfDictionaryImpl encryptDict, string ownerPassword, byte[] encryptionKey, byte[] u)
		{
			byte[] passwordBytes = getPasswordBytes(ownerPassword);
			/// Generate 16 random bytes of data using a strong random number generator.
			/// The first 8 bytes are the Validation Salt. The second 8 bytes are the Key Salt.
			byte[] ownerValidationAndKeySalt = CryptoHelpers.GenerateRandomBytes(16);

			/// Compute the 32-byte hash as specified in Algorithm 2.B with the password, 
			///	the Owner Validation Salt, and the 48-byte U string.
			byte[] oHash = CryptoHelpers.ComputeSha256Hash(passwordBytes, ownerValidationAndKeySalt, 0, 8, u);

			/// The 48-byte string consisting of the 32-byte hash followed by the Validation Salt 
			///	followed by the Key Salt is stored as the O key.
			byte[] o = StringUtils.Concat(oHash, ownerValidationAndKeySalt);
			encryptDict.Add("O", PdfStringImpl.CreateHexString(o));

			/// To compute the OE string, ... as follows:
			///	Compute the 32-byte hash as specified in Algorithm 2.B 
			///	with the password, the Key Salt, and the 48-byte U string. 
			byte[] ownerIntermediateKey = CryptoHelpers.ComputeSha256Hash(passwordBytes, ownerValidationAndKeySalt, 8, 8, u);

			/// Use this as the AES key with an initialization vector of zero
			///	to encrypt the 32-byte file encryption key.
			using (SymmetricAlgorithm aes = CryptoHelpers.CreateAesCipher(ownerIntermediateKey, CipherMode.CBC, PaddingMode.None, new byte[16]))
			{
				ICryptoTransform encryptor = aes.CreateEncryptor();
				byte[] oe = encryptor.TransformFinalBlock(encryptionKey, 0, encryptionKey.Length);
				encryptDict.Add("OE", PdfStringImpl.CreateHexString(oe));
			}
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling",
			Justification = "This class uses lot of helpers.")]
		public static void SetPermissions(EncryptionDictionary encryptDict, uint permissions, byte[] encryptionKey)
		{
			// The Perms block is 16 bytes: P in little-endian order, four 0xFF bytes, T or F,
			// "adb", then 4 random bytes. It is encrypted as a single ECB block.
			byte[] data = new byte[16];
			// little endian
			data[0] = (byte)(permissions << 24 >> 24);
			data[1] = (byte)(permissions << 16 >> 24);
			data[2] = (byte)(permissions << 8 >> 24);
			data[3] = (byte)(permissions >> 24);

			for (int i = 0; i < 4; i++)
				data[4 + i] = 0xFF;

			// validatePermissions compares this byte with EncryptMetadata, so the two must agree.
			data[8] = (byte)(encryptDict.EncryptMetadata ? 'T' : 'F');
			// characters 'adb' (indicating Adobe) are stored in bytes 9 through 11 of Perms.
			data[9] = (byte)'a'; data[10] = (byte)'d'; data[11] = (byte)'b';

			byte[] bytes = CryptoHelpers.GenerateRandomBytes(4);
			for (int i = 0; i < bytes.Length; ++i)
				data[12 + i] = bytes[i];

			using (SymmetricAlgorithm aes = CryptoHelpers.CreateAesCipher(encryptionKey, CipherMode.ECB, PaddingMode.None, new byte[16]))
			{
				ICryptoTransform encryptor = aes.CreateEncryptor();
				byte[] perms = encryptor.TransformFinalBlock(data, 0, data.Length);
				encryptDict.Dictionary.Add("Perms", PdfStringImpl.CreateHexString(perms));
			}
		}

		private static void validatePermissions(EncryptionDictionary encryptDict, byte[] encryptionKey)
		{
			byte[] perms = encryptDict.GetPasswordHash("Perms");
			if (perms.Length < 16)
				throw new CannotDecryptPdfException("Document permissions are invalid."); // 7.6.3.4 Table 21

			byte[] decryptedPerms = null;
			using (SymmetricAlgorithm aes = CryptoHelpers.CreateAesCipher(encryptionKey, CipherMode.ECB, PaddingMode.None, new byte[16]))
			{
				ICryptoTransform decryptor = aes.CreateDecryptor();
				decryptedPerms = decryptor.TransformFinalBlock(perms, 0, perms.Length);
			}

			// A wrong key decrypts to noise, so checking for "adb" catches it.
			if (!(decryptedPerms[9] == 'a' && decryptedPerms[10] == 'd') || !(decryptedPerms[11] == 'b'))
				throw new CannotDecryptPdfException("Document permissions are invalid."); // 7.6.3.4 Table 21

			// 7.6.4.3.4 Algorithm 2.A: step b.2 
			// Decrypt the 16-byte string using AES-256 in ECB mode with an initialization vector of zero 
			// and the file encryption key as the key. 
			// The first 4 bytes are the P bytes, in little-endian order.
			uint p = (uint)decryptedPerms[0] + (uint)(decryptedPerms[1] << 8) + (uint)(decryptedPerms[2] << 16) + (uint)(decryptedPerms[3] << 24);
			if (p != encryptDict.PermissionsRaw)
				throw new CannotDecryptPdfException("Document permissions are invalid.");

			byte encryptMetadata = (byte)(encryptDict.EncryptMetadata ? 0x54 /* 'T' */: 0x46 /* 'F' */);
			if (decryptedPerms[8] != encryptMetadata /** The ninth byte, in the validated case, must be T or F **/)
				throw new CannotDecryptPdfException("Document permissions are invalid.");
		}

		/// <summary>
		/// Transforms input string into UTF-8-encoded string. 
		/// If result string length is greater then 127 bytes
		/// it shrinks result string to 127 bytes
		/// </summary>
		/// <returns>UTF-8-encoded string</returns>
		private static byte[] getPasswordBytes(string value)
		{
			// Passwords are limited to 127 UTF-8 bytes. Truncating by bytes may cut a multi-byte
			// character in the middle.
			byte[] data = Encoding.UTF8.GetBytes(value);
			if (data.Length < 127)
				return data;

			byte[] result = new byte[127];
			Buffer.BlockCopy(data, 0, result, 0, 127);
			return result;
		}

		/// <summary>
		/// The intermediate key is hashed from the key salt at bytes 40..48 of hash. Owner keys
		/// also pass the 48-byte U string as additionalData.
		/// </summary>
		private static byte[] computeEncryptionKey(byte[] password, byte[] hash, byte[] encryptedData, byte[] additionalData = null)
		{
			/// 7.6.4.3.4 Algorithm 2.A: Using the 32-byte hash, 8-byte Encrypted User Key Salt, and 
			///	possibly the 48-byte U string, compute the intermediate user key as follows:
			///		The validation salt for comparison [32...40)
			///		The key salt for hashing [40...48)
			byte[] intermediateKey = CryptoHelpers.ComputeSha256Hash(password, hash, 40, 8, additionalData);
			
			/// Using the result of step as the key and an initialization vector of zero, 
			/// decrypt the 32-byte UE string using AES-256 in no-padding mode 
			/// to obtain the file encryption key
			
			using (SymmetricAlgorithm aes = CryptoHelpers.CreateAesCipher(intermediateKey, CipherMode.CBC, PaddingMode.None, new byte[16]))
			{
				ICryptoTransform decryptor = aes.CreateDecryptor();
				return decryptor.TransformFinalBlock(encryptedData, 0, encryptedData.Length);
			}
		}
	}
}
