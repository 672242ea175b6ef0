namespace BitMiracle.Quaralix.Pdf.Internal.Encryption
{
	/// <summary>
	/// The method of a crypt filter (the /CFM entry of a crypt filter dictionary, PDF32000:2008
	/// s7.6.5).
	/// </summary>
	internal enum CryptFilter
	{
		/// <summary>
		/// The data is not encrypted (the Identity filter).
		/// </summary>
		Identity,

		/// <summary>
		/// The filter has /CFM /None: the data is left as it is.
		/// </summary>
		None,

		/// <summary>
		/// RC4 with a per-object key.
		/// </summary>
		V2,

		/// <summary>
		/// AES-128 in CBC mode with a per-object key.
		/// </summary>
		AESV2,

		/// <summary>
		/// AES-256 in CBC mode with the file key.
		/// </summary>
		AESV3
	}
}
