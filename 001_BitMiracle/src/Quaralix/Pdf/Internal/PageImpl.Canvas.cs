using System;

using BitMiracle.Quaralix.Pdf.Internal.Actions;
using BitMiracle.Quaralix.Pdf.Internal.Annotations;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    internal partial class PageImpl
    {
        /// <summary>
        /// The canvas that draws on this page; one per page of the document.
        /// </summary>
        public CanvasImpl Canvas
        {
            get { return ((PdfDocumentImpl)m_document).GetCanvas(this); }
        }

        /// <summary>
        /// Adds a link that opens the URI. The area is in canvas space (origin at the top-left
        /// corner, y down); its width or height may be negative.
        /// </summary>
        public void AddHyperlink(PdfRectangle area, Uri uri)
        {
            if (area == null)
                throw new ArgumentNullException("area");

            if (uri == null)
                throw new ArgumentNullException("uri");

            string target = uri.IsAbsoluteUri ? uri.AbsoluteUri : uri.OriginalString;
            AnnotationFactory.AddLink(m_document, this, toPdfSpace(area), AnnotationFactory.CreateUriAction(target));
        }

        /// <summary>
        /// Adds an area (in canvas space) that runs the go-to action when clicked.
        /// </summary>
        public void AddActionArea(PdfRectangle area, GoToActionImpl action)
        {
            if (area == null)
                throw new ArgumentNullException("area");

            AnnotationFactory.AddLink(m_document, this, toPdfSpace(area), action.GetDictionary(m_document));
        }

        private PdfBox toPdfSpace(PdfRectangle area)
        {
            PdfBox crop = CropBox;
            return new PdfBox(crop.Left + area.X, crop.Top - area.Y,
                crop.Left + area.X + area.Width, crop.Top - area.Y - area.Height);
        }
    }
}
