namespace BitMiracle.Quaralix.Pdf.Internal.Encryption
{
	/// <summary>
	/// Encryptor and decryptor of the standard security handler revisions 2 to 4: RC4 or AES-128
	/// with a key made for each object from the file key.
	/// </summary>
	internal sealed partial class StandardEncryptor : Encryptor
	{
		private int m_objectId;
		private int m_generation;

		public StandardEncryptor(EncryptionDictionary encryptDictionary)
			: base(encryptDictionary)
		{
		}

		/// <summary>
		/// Keeps the object number and generation; the object key is made when the data is
		/// processed, since it depends on the crypt filter of strings or streams.
		/// </summary>
		public override void InitEncryptionKey(int objectID, int generation, bool forStream)
		{
			m_objectId = objectID;
			m_generation = generation;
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

		private byte[] processBuffer(byte[] src, long offset, long len, bool processStream, bool encrypt)
		{
			ICipher cipher;
			byte[] key;
			switch (getCryptFilter(processStream))
			{
				case CryptFilter.V2:
					cipher = new Rc4Cipher();
					key = StandardAlgorithms.ComputeObjectKey(m_encryptionKey, m_objectId, m_generation, false);
					break;

				case CryptFilter.AESV2:
					cipher = new AesCipher();
					key = StandardAlgorithms.ComputeObjectKey(m_encryptionKey, m_objectId, m_generation, true);
					break;

				case CryptFilter.AESV3:
					cipher = new AesCipher();
					key = m_encryptionKey;
					break;

				default:
					cipher = new IdentityCipher();
					key = m_encryptionKey;
					break;
			}

			cipher.Init(key, key.Length);
			if (encrypt)
				return cipher.Encrypt(src, offset, len);

			return cipher.Decrypt(src, offset, len);
		}
	}
}
