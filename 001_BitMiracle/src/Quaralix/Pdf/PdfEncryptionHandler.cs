using BitMiracle.Quaralix.Pdf.Internal;
using BitMiracle.Quaralix.Pdf.Internal.Encryption;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// Encrypts a saved document with passwords (the standard security handler). Pass it in
    /// <see cref="PdfSaveOptions.EncryptionHandler"/>.
    /// </summary>
    /// <remarks>
    /// The user password is needed to open the document; when it is empty, the document opens
    /// without a password. The owner password grants full access; when it is empty, the user
    /// password serves as the owner password.
    /// </remarks>
    public partial class PdfEncryptionHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfEncryptionHandler"/> class that
        /// encrypts with AES-256.
        /// </summary>
        /// <param name="ownerPassword">The owner password.</param>
        /// <param name="userPassword">The user password.</param>
        public PdfEncryptionHandler(string ownerPassword, string userPassword)
            : this(ownerPassword, userPassword, PdfEncryptionAlgorithm.Aes256)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfEncryptionHandler"/> class.
        /// </summary>
        /// <param name="ownerPassword">The owner password.</param>
        /// <param name="userPassword">The user password.</param>
        /// <param name="algorithm">The encryption algorithm.</param>
        public PdfEncryptionHandler(string ownerPassword, string userPassword, PdfEncryptionAlgorithm algorithm)
        {
            OwnerPassword = ownerPassword;
            UserPassword = userPassword;
            Algorithm = algorithm;
        }

        /// <summary>
        /// Gets or sets the owner password.
        /// </summary>
        public string OwnerPassword { get; set; }

        /// <summary>
        /// Gets or sets the user password.
        /// </summary>
        public string UserPassword { get; set; }

        /// <summary>
        /// Gets or sets the encryption algorithm. Saving raises the document version to the
        /// one the algorithm needs.
        /// </summary>
        public PdfEncryptionAlgorithm Algorithm { get; set; }

        /// <summary>
        /// Sets the passwords and the algorithm on the encryption dictionary of a document
        /// before it is saved.
        /// </summary>
        internal void ApplyTo(IDocument document, EncryptionDictionary encryptDictionary)
        {
            encryptDictionary.OwnerPassword = OwnerPassword ?? string.Empty;
            encryptDictionary.UserPassword = UserPassword ?? string.Empty;
            encryptDictionary.SetAlgorithm(document, Algorithm);
        }
    }
}
