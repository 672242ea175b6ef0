namespace BitMiracle.Quaralix.Pdf.Internal.Encryption
{
	/// <summary>
	/// A symmetric cipher for strings and streams. Init must be called before each use.
	/// </summary>
	internal partial interface ICipher
	{
		/// <summary>
		/// Sets the key: the first <paramref name="keyLength"/> bytes of <paramref name="key"/>.
		/// </summary>
		void Init(byte[] key, int keyLength);

		byte[] Encrypt(byte[] src, long offset, long len);

		byte[] Decrypt(byte[] src, long offset, long len);
	}
}
