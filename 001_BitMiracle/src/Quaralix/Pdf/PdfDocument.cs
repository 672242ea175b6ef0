using System;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// A PDF document: a new one, or one read from a file or a stream.
    /// </summary>
    public sealed partial class PdfDocument : IDisposable
    {
        private PdfDocumentImpl m_document;
        private PdfPageCollection m_pages;

        /// <summary>
        /// Creates a new document with one empty page.
        /// </summary>
        public PdfDocument()
            : this(PdfConfigurationOptions.Create())
        {
        }

        /// <summary>
        /// Creates a new document with one empty page, using the given configuration.
        /// </summary>
        /// <param name="configuration">The stream provider and font loader to use.</param>
        public PdfDocument(PdfConfigurationOptions configuration)
        {
            if (configuration == null)
                throw new ArgumentNullException(nameof(configuration));

            attach(new PdfDocumentImpl(configuration));
        }

        /// <summary>
        /// Opens the document in the file.
        /// </summary>
        /// <param name="fileName">The path of the PDF file.</param>
        public PdfDocument(string fileName)
            : this(fileName, null)
        {
        }

        /// <summary>
        /// Opens the document in the file with a password.
        /// </summary>
        /// <param name="fileName">The path of the PDF file.</param>
        /// <param name="password">The owner or user password; null or empty for none.</param>
        /// <exception cref="IncorrectPasswordException">The document is encrypted and the password
        /// opens it neither as its owner nor as a user.</exception>
        public PdfDocument(string fileName, string password)
        {
            if (fileName == null)
                throw new ArgumentNullException(nameof(fileName));

            // The file is read through the stream until the document is disposed.
            Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            attach(new PdfDocumentImpl(PdfConfigurationOptions.Create(), stream, password));
        }

        /// <summary>
        /// Opens the document in the stream.
        /// </summary>
        /// <param name="stream">A readable, seekable stream holding the PDF document.</param>
        public PdfDocument(Stream stream)
            : this(stream, null)
        {
        }

        /// <summary>
        /// Opens the document in the stream with a password. The stream's content is copied, so
        /// the caller may close the stream afterwards.
        /// </summary>
        /// <param name="stream">A readable stream holding the PDF document.</param>
        /// <param name="password">The owner or user password; null or empty for none.</param>
        public PdfDocument(Stream stream, string password)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            MemoryStream copy = new MemoryStream();
            if (stream.CanSeek)
                stream.Position = 0;

            stream.CopyTo(copy);
            copy.Position = 0;
            attach(new PdfDocumentImpl(PdfConfigurationOptions.Create(), copy, password));
        }

        internal PdfDocument(PdfDocumentImpl document)
        {
            m_document = document;
        }

        /// <summary>
        /// The pages of the document.
        /// </summary>
        public PdfPageCollection Pages
        {
            get
            {
                if (m_pages == null)
                    m_pages = new PdfPageCollection(InternalDocument);

                return m_pages;
            }
        }

        /// <summary>
        /// The number of pages in the document.
        /// </summary>
        public int PageCount
        {
            get { return InternalDocument.PageCount; }
        }

        /// <summary>
        /// The document information (title, author, creator, dates …).
        /// </summary>
        public PdfInfo Info
        {
            get { return InternalDocument.Info.Public; }
        }

        /// <summary>
        /// The options used by <see cref="Save(string)"/> and <see cref="Save(Stream)"/>.
        /// </summary>
        public PdfSaveOptions SaveOptions
        {
            get { return InternalDocument.SaveOptions.Public; }
        }

        internal PdfDocumentImpl InternalDocument
        {
            get
            {
                if (m_document == null)
                    throw new ObjectDisposedException(nameof(PdfDocument));

                return m_document;
            }
        }

        /// <summary>
        /// Appends a new page. It has the size of the last page, or the default size (US Letter)
        /// when the document has no pages.
        /// </summary>
        /// <returns>The new page.</returns>
        public PdfPage AddPage()
        {
            PdfDocumentImpl document = InternalDocument;
            double width = PageImpl.DefaultWidth;
            double height = PageImpl.DefaultHeight;
            if (document.PageCount > 0)
            {
                PageImpl last = document.GetPage(document.PageCount - 1);
                width = last.Width;
                height = last.Height;
            }

            return document.AddPage(width, height).Public;
        }

        /// <summary>
        /// Saves the document to the file, overwriting it, with the options in
        /// <see cref="SaveOptions"/>.
        /// </summary>
        /// <param name="fileName">The path of the output file.</param>
        public void Save(string fileName)
        {
            if (fileName == null)
                throw new ArgumentNullException(nameof(fileName));

            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite))
                Save(stream);
        }

        /// <summary>
        /// Writes the document to the stream with the options in <see cref="SaveOptions"/>.
        /// </summary>
        /// <param name="stream">A writable stream.</param>
        public void Save(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            InternalDocument.Save(stream);
        }

        /// <summary>
        /// Writes the document to the stream with the given options. They replace those in
        /// <see cref="SaveOptions"/>.
        /// </summary>
        /// <param name="stream">A writable stream.</param>
        /// <param name="options">The options to save with.</param>
        public void Save(Stream stream, PdfSaveOptions options)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            if (options == null)
                throw new ArgumentNullException(nameof(options));

            InternalDocument.Save(stream, options);
        }

        /// <summary>
        /// Releases the document and the file or stream it was read from.
        /// </summary>
        public void Dispose()
        {
            if (m_document == null)
                return;

            m_document.Dispose();
            m_document = null;
        }

        private void attach(PdfDocumentImpl document)
        {
            m_document = document;
            document.Public = this;
        }
    }
}
