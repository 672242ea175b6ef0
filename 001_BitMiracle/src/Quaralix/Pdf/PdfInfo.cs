using System;

using BitMiracle.Quaralix.Pdf.Internal;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// The document information: title, author, subject, keywords, creator, producer and dates.
    /// Text values are null when the document has none; setting null or an empty string removes
    /// the value.
    /// </summary>
    public sealed partial class PdfInfo
    {
        private readonly InfoImpl m_info;

        internal PdfInfo(InfoImpl info)
        {
            m_info = info;
        }

        /// <summary>
        /// The document's title.
        /// </summary>
        public string Title
        {
            get { return m_info.Title; }
            set { m_info.Title = value; }
        }

        /// <summary>
        /// The person who created the document.
        /// </summary>
        public string Author
        {
            get { return m_info.Author; }
            set { m_info.Author = value; }
        }

        /// <summary>
        /// The subject of the document.
        /// </summary>
        public string Subject
        {
            get { return m_info.Subject; }
            set { m_info.Subject = value; }
        }

        /// <summary>
        /// Keywords associated with the document.
        /// </summary>
        public string Keywords
        {
            get { return m_info.Keywords; }
            set { m_info.Keywords = value; }
        }

        /// <summary>
        /// The application that created the original content of the document.
        /// </summary>
        public string Creator
        {
            get { return m_info.Creator; }
            set { m_info.Creator = value; }
        }

        /// <summary>
        /// The application that produced the PDF.
        /// </summary>
        public string Producer
        {
            get { return m_info.Producer; }
            set { m_info.Producer = value; }
        }

        /// <summary>
        /// When the document was created, in UTC; null when unknown.
        /// </summary>
        public DateTime? CreationDate
        {
            get { return m_info.CreationDate; }
            set { m_info.CreationDate = value; }
        }

        /// <summary>
        /// When the document was last changed, in UTC; null when unknown.
        /// </summary>
        public DateTime? ModificationDate
        {
            get { return m_info.ModificationDate; }
            set { m_info.ModificationDate = value; }
        }
    }
}
