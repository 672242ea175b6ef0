namespace BitMiracle.Quaralix.Pdf.Internal.Encryption
{
	/// <summary>
	/// Encryptor and decryptor for AES-256 algorithm.
	/// </summary>
	internal sealed class Aes256Encryptor : Encryptor
	{
		public Aes256Encryptor(EncryptionDictionary encryptDictionary)
			: base(encryptDictionary)
		{
		}

		/// <summary>
		/// Left empty because AES-256 uses the file key directly, with no per-object key.
		/// </summary>
		public override void InitEncryptionKey(int objectID, int generation, bool forStream)
		{
			/// For AES-256 the key used to encrypt the document's strings and streams 
			/// is the file encryption key, so there is nothing to compute per object.
		}

		public override byte[] EncryptStream(byte[] src, long offset, long len)
		{
			return processBuffer(src, offset, len, true, true);
		}

		public override byte[] EncryptString(byte[] src)
		{
			return processBuffer(src, 0, src.Length, false, true);
		}

		public override byte[] DecryptStream(byte[] src, long offset, long len)
		{
			return processBuffer(src, offset, len, true, false);
		}

		public override byte[] DecryptString(byte[] src)
		{
			return processBuffer(src, 0, src.Length, false, false);
		}

		/// <summary>
		/// A new cipher is created and initialized on every call, so no state is carried between
		/// strings or streams.
		/// </summary>
		private byte[] processBuffer(byte[] src, long offset, long len, bool processStream, bool encrypt)
		{
			ICipher cipher = createCipher(processStream);
			cipher.Init(m_encryptionKey, KeyLength);

			if (encrypt)
				return cipher.Encrypt(src, offset, len);

			return cipher.Decrypt(src, offset, len);
		}

		private ICipher createCipher(bool encryptStream)
		{
			// An Identity crypt filter passes data through unchanged.
			if (getCryptFilter(encryptStream) == CryptFilter.Identity)
				return new IdentityCipher();

			return new AesCipher();
		}
	}
}
