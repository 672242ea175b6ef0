using System;
using System.Globalization;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Encryption
{
	/// <summary>
	/// The encryption dictionary of a document (the /Encrypt entry of the trailer) for the
	/// standard security handler: read from a file to open it, or built to save a document
	/// encrypted.
	/// </summary>
	internal partial class EncryptionDictionary
	{
		/// <summary>
		/// Every permission granted: all bits set except the two lowest, which must be 0.
		/// </summary>
		public const uint AllPermissions = 0xFFFFFFFC;

		private const string StandardCryptFilterName = "StdCF";

		private readonly ICore m_provider;
		private PdfDictionaryImpl m_dictionary;

		private PdfEncryptionAlgorithm m_algorithm = PdfEncryptionAlgorithm.Aes256;
		private int m_version;
		private int m_revision;
		private int m_keyLength;
		private CryptFilter m_streamFilter;
		private CryptFilter m_stringFilter;

		/// <summary>
		/// Creates an empty dictionary for saving: AES-256, every permission, no passwords.
		/// </summary>
		public EncryptionDictionary(ICore provider)
		{
			m_provider = provider;
			m_dictionary = new PdfDictionaryImpl();
			PermissionsRaw = AllPermissions;
			EncryptMetadata = true;
			OwnerPassword = string.Empty;
			UserPassword = string.Empty;
			setParameters(m_algorithm);
		}

		/// <summary>
		/// Reads the encryption dictionary of a file.
		/// </summary>
		/// <exception cref="CannotDecryptPdfException">The security handler is not the standard
		/// one, or its revision is not supported.</exception>
		public EncryptionDictionary(ICore provider, PdfDictionaryImpl dictionary)
		{
			m_provider = provider;
			m_dictionary = dictionary;
			OwnerPassword = string.Empty;
			UserPassword = string.Empty;
			read();
		}

		public PdfDictionaryImpl Dictionary
		{
			get { return m_dictionary; }
		}

		/// <summary>
		/// Gets or sets the permission flags (the /P entry) as an unsigned number.
		/// </summary>
		public uint PermissionsRaw { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether metadata streams are encrypted.
		/// </summary>
		public bool EncryptMetadata { get; set; }

		public PdfEncryptionAlgorithm Algorithm
		{
			get { return m_algorithm; }
		}

		/// <summary>
		/// Gets or sets the owner password used when the document is saved.
		/// </summary>
		public string OwnerPassword { get; set; }

		/// <summary>
		/// Gets or sets the user password used when the document is saved.
		/// </summary>
		public string UserPassword { get; set; }

		/// <summary>
		/// Gets a value indicating whether the document is saved encrypted: it is when it has an
		/// owner or a user password.
		/// </summary>
		public bool IsEncryptionRequired
		{
			get { return !string.IsNullOrEmpty(OwnerPassword) || !string.IsNullOrEmpty(UserPassword); }
		}

		/// <summary>
		/// Sets the algorithm used when the document is saved and raises the version of
		/// <paramref name="document"/> to the one the algorithm needs.
		/// </summary>
		public void SetAlgorithm(IDocument document, PdfEncryptionAlgorithm algorithm)
		{
			m_algorithm = algorithm;
			setParameters(algorithm);

			if (document != null)
				document.EnsureVersionIs(getRequiredVersion(algorithm));
		}

		/// <summary>
		/// Returns the bytes of a string entry (O, U, OE, UE, Perms), or an empty array when the
		/// entry is missing.
		/// </summary>
		public byte[] GetPasswordHash(string key)
		{
			PdfObjectImpl obj = m_dictionary[key];
			if (obj == null)
				return new byte[0];

			PdfStringImpl str = m_provider.GetString(obj);
			if (str == null)
				return new byte[0];

			return str.UnescapedBytes ?? new byte[0];
		}

		/// <summary>
		/// Returns the crypt filter of streams (StmF) or of strings (StrF).
		/// </summary>
		public CryptFilter GetCryptFilter(bool forStream)
		{
			return forStream ? m_streamFilter : m_stringFilter;
		}

		/// <summary>
		/// Checks <paramref name="password"/> against the dictionary read from a file and returns
		/// the encryptor that decrypts the file.
		/// </summary>
		/// <param name="password">The owner or the user password; null or empty for none.</param>
		/// <param name="fileId">The first element of the trailer's /ID array (may be empty).</param>
		/// <exception cref="IncorrectPasswordException">The password is neither the owner nor
		/// the user password.</exception>
		public Encryptor CreateEncryptor(string password, byte[] fileId)
		{
			if (password == null)
				password = string.Empty;

			Encryptor encryptor;
			byte[] key;
			if (m_revision >= 5)
			{
				key = Aes256Algorithms.ComputeEncryptionKey(this, password);
				encryptor = new Aes256Encryptor(this);
			}
			else
			{
				key = StandardAlgorithms.Authenticate(password, GetPasswordHash("O"), GetPasswordHash("U"),
					PermissionsRaw, fileId, m_revision, m_keyLength, EncryptMetadata);
				if (key == null)
					throw new IncorrectPasswordException("Password is incorrect.");

				encryptor = new StandardEncryptor(this);
			}

			encryptor.SetEncryptionKey(key);
			return encryptor;
		}

		/// <summary>
		/// Builds the dictionary entries for saving with the passwords, permissions and algorithm
		/// set on this instance, and returns the encryptor for the saved file; returns null when
		/// the document is saved without encryption (no passwords).
		/// </summary>
		/// <param name="fileId">The first element of the /ID array written in the trailer of the
		/// saved file.</param>
		/// <remarks>The new entries replace <see cref="Dictionary"/>, which the writer puts in
		/// the trailer as /Encrypt; it is marked to be written unencrypted.</remarks>
		public Encryptor CreateEncryptorForSaving(byte[] fileId)
		{
			if (!IsEncryptionRequired)
				return null;

			setParameters(m_algorithm);
			string userPassword = UserPassword ?? string.Empty;
			string ownerPassword = string.IsNullOrEmpty(OwnerPassword) ? userPassword : OwnerPassword;

			m_dictionary = new PdfDictionaryImpl();
			m_dictionary.WriteUnEncrypted = true;
			m_dictionary.Add("Filter", PdfNameImpl.CreateFromName("Standard"));
			m_dictionary.AddNumber("V", m_version);
			m_dictionary.AddNumber("R", m_revision);
			m_dictionary.AddNumber("Length", m_keyLength * 8);
			// P is a signed 32-bit number in the file.
			m_dictionary.AddNumber("P", unchecked((int)PermissionsRaw));
			if (m_version >= 4)
			{
				PdfDictionaryImpl stdCF = new PdfDictionaryImpl();
				stdCF.Add("Type", PdfNameImpl.CreateFromName("CryptFilter"));
				stdCF.Add("CFM", PdfNameImpl.CreateFromName(m_streamFilter.ToString()));
				stdCF.Add("AuthEvent", PdfNameImpl.CreateFromName("DocOpen"));
				stdCF.AddNumber("Length", m_keyLength);

				PdfDictionaryImpl cf = new PdfDictionaryImpl();
				cf.Add(StandardCryptFilterName, stdCF);
				m_dictionary.Add("CF", cf);
				m_dictionary.Add("StmF", PdfNameImpl.CreateFromName(StandardCryptFilterName));
				m_dictionary.Add("StrF", PdfNameImpl.CreateFromName(StandardCryptFilterName));
				if (!EncryptMetadata)
					m_dictionary.AddBoolean("EncryptMetadata", false);
			}

			byte[] key;
			Encryptor encryptor;
			if (m_revision >= 5)
			{
				key = Aes256Algorithms.GenerateEncryptionKey();
				byte[] u = Aes256Algorithms.SetUserPassword(m_dictionary, userPassword, key);
				Aes256Algorithms.SetOwnerPassword(m_dictionary, ownerPassword, key, u);
				Aes256Algorithms.SetPermissions(this, PermissionsRaw, key);
				encryptor = new Aes256Encryptor(this);
			}
			else
			{
				byte[] userBytes = StandardAlgorithms.GetPasswordBytes(userPassword);
				byte[] ownerBytes = StandardAlgorithms.GetPasswordBytes(ownerPassword);
				byte[] o = StandardAlgorithms.ComputeOwnerValue(ownerBytes, userBytes, m_revision, m_keyLength);
				key = StandardAlgorithms.ComputeFileKey(userBytes, o, PermissionsRaw, fileId, m_revision, m_keyLength, EncryptMetadata);
				byte[] u = StandardAlgorithms.ComputeUserValue(key, fileId, m_revision);
				m_dictionary.Add("O", PdfStringImpl.CreateHexString(o));
				m_dictionary.Add("U", PdfStringImpl.CreateHexString(u));
				encryptor = new StandardEncryptor(this);
			}

			encryptor.SetEncryptionKey(key);
			return encryptor;
		}

		/// <summary>
		/// Returns the lowest PDF version that supports <paramref name="algorithm"/>.
		/// </summary>
		private static PdfVersion getRequiredVersion(PdfEncryptionAlgorithm algorithm)
		{
			switch (algorithm)
			{
				case PdfEncryptionAlgorithm.Rc4Key40:
					return PdfVersion.Pdf11;
				case PdfEncryptionAlgorithm.Rc4Key128:
					return PdfVersion.Pdf14;
				case PdfEncryptionAlgorithm.Aes128:
					return PdfVersion.Pdf16;
				default:
					return PdfVersion.Pdf17;
			}
		}

		private void setParameters(PdfEncryptionAlgorithm algorithm)
		{
			switch (algorithm)
			{
				case PdfEncryptionAlgorithm.Rc4Key40:
					m_version = 1;
					m_revision = 2;
					m_keyLength = 5;
					m_streamFilter = CryptFilter.V2;
					break;

				case PdfEncryptionAlgorithm.Rc4Key128:
					m_version = 2;
					m_revision = 3;
					m_keyLength = 16;
					m_streamFilter = CryptFilter.V2;
					break;

				case PdfEncryptionAlgorithm.Aes128:
					m_version = 4;
					m_revision = 4;
					m_keyLength = 16;
					m_streamFilter = CryptFilter.AESV2;
					break;

				default:
					m_version = 5;
					m_revision = 6;
					m_keyLength = 32;
					m_streamFilter = CryptFilter.AESV3;
					break;
			}

			m_stringFilter = m_streamFilter;
		}

		private void read()
		{
			string filter = m_dictionary.GetNameValue("Filter", m_provider);
			if (filter != "Standard")
			{
				throw new CannotDecryptPdfException(string.Format(CultureInfo.InvariantCulture,
					"The security handler '{0}' is not supported.", filter));
			}

			m_version = m_dictionary.GetOptionalInteger("V", 0, m_provider);
			m_revision = m_dictionary.GetOptionalInteger("R", 0, m_provider);
			PermissionsRaw = unchecked((uint)m_dictionary.GetOptionalInteger("P", unchecked((int)AllPermissions), m_provider));

			EncryptMetadata = m_dictionary.GetOptionalBoolean("EncryptMetadata", true, m_provider);

			if (m_revision < 2 || m_revision > 6 || m_revision == 5)
			{
				throw new CannotDecryptPdfException(string.Format(CultureInfo.InvariantCulture,
					"The revision {0} of the standard security handler is not supported.", m_revision));
			}

			int lengthInBits = m_dictionary.GetOptionalInteger("Length", 40, m_provider);
			if (m_version >= 4)
			{
				m_streamFilter = readCryptFilter(m_dictionary.GetNameValue("StmF", m_provider) ?? "Identity", ref lengthInBits);
				m_stringFilter = readCryptFilter(m_dictionary.GetNameValue("StrF", m_provider) ?? "Identity", ref lengthInBits);
			}
			else
			{
				m_streamFilter = CryptFilter.V2;
				m_stringFilter = CryptFilter.V2;
			}

			if (m_revision == 2)
				m_keyLength = 5;
			else if (m_streamFilter == CryptFilter.AESV2 || m_stringFilter == CryptFilter.AESV2)
				m_keyLength = 16;
			else if (m_revision >= 5)
				m_keyLength = 32;
			else
				m_keyLength = Math.Max(5, Math.Min(16, lengthInBits / 8));

			if (m_revision >= 5)
				m_algorithm = PdfEncryptionAlgorithm.Aes256;
			else if (m_streamFilter == CryptFilter.AESV2 || m_stringFilter == CryptFilter.AESV2)
				m_algorithm = PdfEncryptionAlgorithm.Aes128;
			else if (m_revision == 2 || m_keyLength == 5)
				m_algorithm = PdfEncryptionAlgorithm.Rc4Key40;
			else
				m_algorithm = PdfEncryptionAlgorithm.Rc4Key128;
		}

		/// <summary>
		/// Returns the method of the named crypt filter in /CF. Its /Length, when present, gives
		/// the key length: in bytes as most writers put it, or in bits when above 32.
		/// </summary>
		private CryptFilter readCryptFilter(string name, ref int lengthInBits)
		{
			if (name == "Identity")
				return CryptFilter.Identity;

			PdfDictionaryImpl filters = m_dictionary.GetDictionary("CF", m_provider);
			PdfDictionaryImpl filter = filters != null ? filters.GetDictionary(name, m_provider) : null;
			if (filter == null)
				return CryptFilter.Identity;

			int length = filter.GetOptionalInteger("Length", 0, m_provider);
			if (length > 0)
				lengthInBits = length <= 32 ? length * 8 : length;

			switch (filter.GetNameValue("CFM", m_provider))
			{
				case "V2":
					return CryptFilter.V2;
				case "AESV2":
					return CryptFilter.AESV2;
				case "AESV3":
					return CryptFilter.AESV3;
				default:
					return CryptFilter.None;
			}
		}
	}
}
