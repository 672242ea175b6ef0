using System;

using BitMiracle.Quaralix.Pdf.Internal;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// A page of a PDF document.
    /// </summary>
    public sealed partial class PdfPage
    {
        private readonly PageImpl m_page;

        internal PdfPage(PageImpl page)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));

            m_page = page;
        }

        /// <summary>
        /// The document the page belongs to.
        /// </summary>
        public PdfDocument Document
        {
            get { return ((PdfDocumentImpl)m_page.Document).Public; }
        }

        /// <summary>
        /// The width of the visible region of the page (its crop box), in points, before
        /// rotation. Setting it changes the right edge of the media box.
        /// </summary>
        public double Width
        {
            get { return m_page.Width; }
            set { m_page.Width = value; }
        }

        /// <summary>
        /// The height of the visible region of the page (its crop box), in points, before
        /// rotation. Setting it changes the top edge of the media box.
        /// </summary>
        public double Height
        {
            get { return m_page.Height; }
            set { m_page.Height = value; }
        }

        /// <summary>
        /// The size of the visible region of the page, in points, before rotation.
        /// </summary>
        public PdfSize Size
        {
            get { return new PdfSize(m_page.Width, m_page.Height); }
        }

        /// <summary>
        /// How the page is turned when it is shown.
        /// </summary>
        public PdfRotation Rotation
        {
            get { return m_page.Rotation; }
            set { m_page.Rotation = value; }
        }

        /// <summary>
        /// The boundaries of the physical medium the page is to be printed on.
        /// </summary>
        public PdfBox MediaBox
        {
            get { return m_page.MediaBox; }
            set { m_page.MediaBox = value; }
        }

        /// <summary>
        /// The visible region of the page; the media box when the page has no crop box.
        /// </summary>
        public PdfBox CropBox
        {
            get { return m_page.CropBox; }
            set { m_page.CropBox = value; }
        }

        internal PageImpl InternalPage
        {
            get { return m_page; }
        }
    }
}
