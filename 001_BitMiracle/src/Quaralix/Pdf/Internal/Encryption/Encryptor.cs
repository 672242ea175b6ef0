namespace BitMiracle.Quaralix.Pdf.Internal.Encryption
{
	/// <summary>
	/// Encrypts and decrypts the strings and streams of one document with its file key.
	/// </summary>
	/// <remarks>
	/// Call <see cref="InitEncryptionKey"/> with the number and generation of the indirect
	/// object before processing the strings and streams of that object.
	/// </remarks>
	internal abstract partial class Encryptor
	{
		private readonly EncryptionDictionary m_encryptDictionary;

		/// <summary>
		/// The file encryption key.
		/// </summary>
		protected byte[] m_encryptionKey;

		protected Encryptor(EncryptionDictionary encryptDictionary)
		{
			m_encryptDictionary = encryptDictionary;
		}

		/// <summary>
		/// Gets the length of the file key in bytes.
		/// </summary>
		public int KeyLength
		{
			get { return m_encryptionKey.Length; }
		}

		/// <summary>
		/// Gets a value indicating whether metadata streams are encrypted too.
		/// </summary>
		public bool EncryptsMetadata
		{
			get { return m_encryptDictionary.EncryptMetadata; }
		}

		/// <summary>
		/// Selects the object whose strings and streams are processed next.
		/// </summary>
		public abstract void InitEncryptionKey(int objectID, int generation, bool forStream);

		public abstract byte[] EncryptStream(byte[] src, long offset, long len);

		public abstract byte[] EncryptString(byte[] src);

		public abstract byte[] DecryptStream(byte[] src, long offset, long len);

		public abstract byte[] DecryptString(byte[] src);

		internal void SetEncryptionKey(byte[] key)
		{
			m_encryptionKey = key;
		}

		/// <summary>
		/// Returns the crypt filter for streams (StmF) or strings (StrF).
		/// </summary>
		protected CryptFilter getCryptFilter(bool forStream)
		{
			return m_encryptDictionary.GetCryptFilter(forStream);
		}
	}
}
