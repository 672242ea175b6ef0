using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Actions
{
    /// <summary>
    /// A destination: a page of a document and how it is shown.
    /// </summary>
    internal partial class DocumentViewImpl
    {
        private readonly PageImpl m_page;
        private readonly double m_top;

        /// <summary>
        /// A view of the page scrolled so that the point <paramref name="top"/> points below the
        /// top edge of its crop box is at the top of the window, at the current zoom.
        /// </summary>
        public DocumentViewImpl(PageImpl page, double top)
        {
            m_page = page;
            m_top = top;
        }

        /// <summary>
        /// The explicit destination [page /XYZ left top zoom] in PDF space; null entries keep
        /// the viewer's left position and zoom.
        /// </summary>
        public PdfArrayImpl GetDestinationArray()
        {
            PdfBox crop = m_page.CropBox;
            PdfArrayImpl array = new PdfArrayImpl();
            array.Add(m_page.Dictionary);
            array.AddName("XYZ");
            array.Add(new PdfNullImpl());
            array.AddReal(crop.Top - m_top);
            array.Add(new PdfNullImpl());
            return array;
        }
    }
}
