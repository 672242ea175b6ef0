using System.Collections.Generic;

using BitMiracle.Quaralix.Pdf.Internal.Actions;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    internal partial class PdfDocumentImpl
    {
        private readonly Dictionary<PdfDictionaryImpl, CanvasImpl> m_canvases = new Dictionary<PdfDictionaryImpl, CanvasImpl>();

        /// <summary>
        /// The canvas of the page, made on first use.
        /// </summary>
        public CanvasImpl GetCanvas(PageImpl page)
        {
            CanvasImpl canvas;
            if (!m_canvases.TryGetValue(page.Dictionary, out canvas))
            {
                canvas = new CanvasImpl(this, page);
                m_canvases.Add(page.Dictionary, canvas);
            }

            return canvas;
        }

        /// <summary>
        /// A go-to action that shows the page with the point y (in canvas space, points below the
        /// top edge) at the top of the window.
        /// </summary>
        public GoToActionImpl CreateGoToPageAction(int pageIndex, double y)
        {
            return new GoToActionImpl(new DocumentViewImpl(GetPage(pageIndex), y));
        }

        partial void prepareCanvasesToSave()
        {
            foreach (CanvasImpl canvas in m_canvases.Values)
                canvas.WriteContent();
        }
    }
}
