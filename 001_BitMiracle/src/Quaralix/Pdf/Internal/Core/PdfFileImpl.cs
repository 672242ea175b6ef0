using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Encryption;
using BitMiracle.Quaralix.Pdf.Internal.Linearization;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.Pdf.Internal.Core
{
    internal class PdfFileImpl : IDisposable
    {
        private static readonly LogWrapper Log = new LogWrapper("PdfFileImpl");

        private bool m_alreadyDisposed;
        private Stream m_stream;
        private readonly IDocument m_owner;

        // True, when file is linearized
        private bool m_linearized;

        private PdfVersion m_version = PdfVersion.Pdf13;
        private ObjectProvider m_provider;
        private EncryptionDictionary m_encrypt;

        public PdfFileImpl(IDocument owner, IPdfStreamProvider streamProvider)
        {
            m_owner = owner;
            m_provider = new ObjectProvider(owner, streamProvider);
            m_encrypt = new EncryptionDictionary(m_provider);
        }

        public PdfFileImpl(IDocument owner, Stream buffer)
        {
            m_owner = owner;
            m_stream = buffer;
        }

        public PdfVersion Version => m_version;

        public bool IsLinearized => m_linearized;

        public bool UsesObjectStreams => m_provider.UsesObjectStreams;

        public EncryptionDictionary EncryptDictionary => m_encrypt;

        /// <summary>
        /// Gets the objects' provider.
        /// </summary>
        public ICore Provider => m_provider;

        /// <summary>
        /// Starting from the beginning of the file, searches for a PDF file header.
        /// </summary>
        /// <param name="stream">PDF file to search within.</param>
        /// <returns>Position of the PDF file header in the given file.</returns>
        /// <remarks>In most cases the header is first bytes of file.</remarks>
        public static long FindPdfHeader(Stream stream)
        {
            // Only the first TrailerSearchSize bytes are scanned, so a header located after them
            // is not found.
            long size = Math.Min(ParserUtils.TrailerSearchSize, stream.Length);

            byte[] buffer = new byte[size];
            stream.Position = 0;
            stream.Read(buffer, 0, buffer.Length);

            long position = Utils.IndexOf(buffer, StringBytes.PdfVersion, 0, false);
            if (position == -1)
                Log.Warn("No valid PDF header found");

            // The result is -1 when no header is found.
            return position;
        }

        /// <summary>
        /// Releases the provider and the underlying stream.
        /// </summary>
        public void Dispose()
        {
            if (m_alreadyDisposed)
                return;

            // The second constructor never creates a provider, so the null check is needed here.
            if (m_provider != null)
                m_provider.Dispose();

            if (m_stream != null)
                m_stream.Dispose();

            m_stream = null;

            m_alreadyDisposed = true;
            // m_alreadyDisposed makes repeated calls do nothing.
            GC.SuppressFinalize(this);
        }

        public DocumentCatalog GetCatalog()
        {
            return m_provider.GetCatalog();
        }

        public InfoImpl GetInfo()
        {
            return m_provider.GetInfoDictionary();
        }        

        /// <summary>
        /// Parses the specified buffer.
        /// </summary>
        /// <param name="streamProvider">
        /// Provider for destination streams.
        /// </param>
        /// <param name="password">
        /// Document open password. Pass a <see langword="null"/> or empty string in order to try to open
        /// without a password.
        /// </param>
        /// <param name="forAppendOnly">
        /// If set to <see langword="true"/>, parse only enough to open document for the append.
        /// </param>
        public void Parse(IPdfStreamProvider streamProvider, string password, bool forAppendOnly)
        {
            // The version is read from the header before the provider is created, and the header
            // search moves the stream position.
            m_version = parseVersion();
            m_provider = new ObjectProvider(m_owner, streamProvider, m_stream);

            // Decryption is set up before the catalog is checked, since objects cannot be read
            // until it is.
            EncryptionDictionary existingDict = m_provider.PrepareEncryption(password);

            m_provider.ConvertIdsToBinary();
            if (!m_provider.CatalogDictionaryIsValid())
            {
                Log.Warn("Failed to process document catalog.");
                throw new UnexpectedStructureException(
                    "Unexpected PDF structure. " +
                    "This exception usually indicates that PDF document is malformed but also may indicate a bug" +
                    " in Quaralix.Pdf library. " +
                    "Please send us a file for review.");
            }

            m_provider.ConvertSignatureToBinary();

            // just create encrypt dictionary
            m_encrypt = new EncryptionDictionary(m_owner);
            // Only the permissions and algorithm are carried over to the new encryption
            // dictionary, never the passwords.
            if (existingDict != null)
            {
                // restore encrypt dictionary from existing document - it will be used when we will save again.
                m_encrypt.PermissionsRaw = existingDict.PermissionsRaw;

                // use EncryptionDictionary.SetAlgorithm instead of copying Algorithm field
                // because we also want to "levelup" document PDF version if needed.
                m_encrypt.SetAlgorithm(m_owner, existingDict.Algorithm);
            }

            LinearizationData linearization = new LinearizationData(m_provider);
            linearization.TryRead(m_stream);

            // An append-only parse does not change the save options, which preserves the structure
            // needed for incremental update.
            if (forAppendOnly)
            {
                // don't try to adjust document PDF version or linearization properties because we will not save
                // PDF "clean". Instead of losing existing data (user streams) we will use incremental update
                // added in PDF 1.5. As a result the appended file won't be linearized no there is no way to
                // detect actual PDF version.
            }
            else
            {
                DocumentCatalog pages = GetCatalog();
                pages.Parse();

                if (m_provider.UsesObjectStreams)
                {
                    // Object streams found in the source file are kept when the document is saved
                    // again.
                    m_owner.SaveOptions.UseObjectStreams = true;
                }

                if (!linearization.IsLinearized)
                    return;

                // The file is saved linearized again only when its hint data validates against the
                // parsed pages.
                bool isSaneHints = linearization.Validate(
                    m_provider.GetCatalog().Pages,
                    (obj) => m_provider.ObjectIsCompressed(obj));
                if (isSaneHints)
                {
                    m_linearized = true;
                    m_owner.SaveOptions.Linearize = m_linearized;
                }
            }
        }

        public bool IsPasswordProtected(IPdfStreamProvider streamProvider)
        {
            try
            {
                // An empty password opens only documents that have no open password, so an
                // IncorrectPasswordException means one is required.
                Parse(streamProvider, string.Empty, true);
            }
            catch (IncorrectPasswordException)
            {
                return true;
            }

            return false;
        }

        public void DisableProtection()
        {
            EncryptDictionary.OwnerPassword = string.Empty;
            EncryptDictionary.UserPassword = string.Empty;
        }

        [SuppressMessage(
            "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
            Justification = "We don't need to process nulls")]
        public bool IsEqualTo(PdfFileImpl file)
        {
            return m_provider.IsEqualTo(file.m_provider);
        }

        public void FinalizeTrailer()
        {
            m_provider.FinalizeTrailer();
        }

        public void SetTrailerIDs(PdfStringImpl original, PdfStringImpl updated)
        {
            m_provider.SetTrailerIDs(original, updated);
        }

        public long GetObjectOffset(int no)
        {
            return m_provider.GetObjectOffset(no);
        }

        public void EnsureVersionIs(PdfVersion version)
        {
            // The version only ever goes up; a lower request is ignored.
            if (m_version < version)
                m_version = version;
        }

        public void AddMarkInfo()
        {
            PdfDictionaryImpl dict = new PdfDictionaryImpl();
            dict.AddBoolean("Marked", false);

            // The UserProperties and Suspects entries are written only when the version is PDF 1.6
            // or later.
            if (Version >= PdfVersion.Pdf16)
            {
                dict.AddBoolean("UserProperties", false);
                dict.AddBoolean("Suspects", false);
            }

            GetCatalog().Dictionary.Add("MarkInfo", dict);
        }

        /// <summary>
        /// Returns object that represents page dictionaries.
        /// </summary>
        /// <returns>Object that represents page dictionaries.</returns>
        public List<PdfDictionaryImpl> FindPageObjects()
        {
            return m_provider.FindPageObjects();
        }

        public void Append(PdfFileImpl file)
        {
            int newRootId = m_provider.AppendObjectsFrom(file.m_provider);
            PdfDictionaryImpl newCatalog = m_provider.GetObject(newRootId) as PdfDictionaryImpl;
            m_provider.GetCatalog().AppendCatalog(newCatalog);

            // The merged document takes on the higher of the two versions.
            EnsureVersionIs(file.Version);
        }

        public void Save(Stream stream)
        {
            SaveContext context = m_provider.PrepareToSave(m_encrypt);
            context.Stream = stream;

            // Saving with object streams raises the version to 1.5 before the header is written.
            writeHeader(stream);

            m_provider.Write(context);
        }

        public void SaveLinearized(Stream stream)
        {
            // Only page dictionaries are allowed to be compressed.
            // All other objects must be accessible without decompressing.
            foreach (PageImpl page in GetCatalog().Pages)
                page.Dictionary.DontUseInObjectStreams();

            m_provider.GetCatalog().Dictionary.DontUseInObjectStreams();

            // The intermediate data is kept in memory up to 15728640 bytes (15 MB).
            using (StreamWithMemoryLimit intermediateStream = new StreamWithMemoryLimit(
                        initialCapacity => new MemoryStream(initialCapacity),
                        streamToDispose => streamToDispose.Dispose(),
                        15728640, 0))
            {
                SaveContext context = m_provider.PrepareToSave(m_encrypt);
                context.WithObjectStreams = true;
                context.IntermediateStream = intermediateStream;

                Linearizer.HeaderWriter writeHeader = this.writeHeader;
                Linearizer linearizer = m_provider.CreateLinearizer(context, writeHeader);
                linearizer.SaveTo(stream, m_encrypt);
            }
        }

        private static PdfVersion extractVersion(string headerTag)
        {
            // For "%PDF-1.4", idx is 4 and headerTag[idx + 3] is '4', giving version 4; this
            // assumes the enum value equals the minor digit.
            int idx = headerTag.IndexOf('-');
            // The check requires at least three characters after the dash, so both headerTag[idx +
            // 1] and headerTag[idx + 3] exist.
            if (idx != -1 && idx < headerTag.Length - 3)
            {
                char major = headerTag[idx + 1];
                if (major == '1')
                {
                    char minor = headerTag[idx + 3];
                    var version = (PdfVersion)(minor - '0');
                    // A major version other than 1, or a minor digit above 7, falls back to 1.7.
                    if (version <= PdfVersion.Pdf17)
                        return version;
                }
            }

            Log.Warn("Unknown version of PDF file: {0}", headerTag);
            Log.Warn("Assuming latest known version (1.7)");
            return PdfVersion.Pdf17;
        }

        private void writeHeader(Stream stream)
        {
            if (m_owner.SaveOptions.UseObjectStreams)
                EnsureVersionIs(PdfVersion.Pdf15);

            string headerTag = string.Format(
                CultureInfo.InvariantCulture, "%PDF-1.{0}", (int)m_version);

            Utils.WriteDocumentHeader(headerTag, stream);
        }

        private PdfVersion parseVersion()
        {
            long position = m_stream.Position;
            long headerPosition = FindPdfHeader(m_stream);
            if (headerPosition < 0)
            {
                // When no header is found, the caller's stream position is restored and 1.7 is
                // assumed.
                m_stream.Position = position;
                return PdfVersion.Pdf17;
            }

            var parser = new PdfParserImpl(m_stream, headerPosition, m_owner.OnError);
            PdfObjectImpl header = parser.GetNextObject(false);
            if (header == null)
            {
                Log.Warn("Can't parse PDF header.");
                throw new UnexpectedStructureException(
                    "Can not parse the document. " +
                    "This exception usually indicates that PDF document is malformed but also may indicate" +
                    " a bug in Quaralix.Pdf library. " +
                    "Please send us a file for review.");
            }

            return extractVersion(header.ToString());
        }
    }
}
