using System;

namespace BitMiracle.Quaralix.Pdf
{
    public sealed partial class PdfPage
    {
        /// <summary>
        /// The canvas to draw on the page. Its origin is the top-left corner of the page; y grows
        /// downwards; units are points.
        /// </summary>
        public PdfCanvas Canvas
        {
            get { return m_page.Canvas.Public; }
        }

        /// <summary>
        /// Adds a link that opens the URI when the area is clicked.
        /// </summary>
        /// <param name="bounds">The area, in canvas coordinates.</param>
        /// <param name="uri">The URI to open.</param>
        public void AddHyperlink(PdfRectangle bounds, Uri uri)
        {
            m_page.AddHyperlink(bounds, uri);
        }

        /// <summary>
        /// Adds an area that runs the action when clicked.
        /// </summary>
        /// <param name="bounds">The area, in canvas coordinates.</param>
        /// <param name="action">The action to run.</param>
        public void AddActionArea(PdfRectangle bounds, PdfGoToAction action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            m_page.AddActionArea(bounds, action.Impl);
        }
    }
}
