/*
 * Makes link annotations: AddLink builds a Link annotation dictionary for an area of a page,
 * registers it with the document, and appends it to the page's Annots array. CreateUriAction
 * builds an action dictionary that can be passed to AddLink as its action.
 */
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Annotations
{
    internal partial class AnnotationFactory
    {
        /// <summary>
        /// Adds a borderless link annotation to the page: the area (in PDF space) runs the action
        /// when clicked.
        /// </summary>
        public static PdfDictionaryImpl AddLink(IDocument document, PageImpl page, PdfBox area, PdfDictionaryImpl action)
        {
            PdfDictionaryImpl annotation = new PdfDictionaryImpl();
            annotation.Add("Type", PdfNameImpl.CreateFromRawValue("Annot"));
            annotation.Add("Subtype", PdfNameImpl.CreateFromRawValue("Link"));
            annotation.Add("Rect", PdfArrayImpl.FromBox(area));
            // A Border of [0 0 0] gives zero corner radii and zero width, so no border is drawn
            // around the area.
            PdfArrayImpl border = new PdfArrayImpl();
            border.AddNumber(0);
            border.AddNumber(0);
            border.AddNumber(0);
            annotation.Add("Border", border);
            annotation.Add("P", page.Dictionary);
            annotation.Add("A", action);
            document.Register(annotation);

            // If the page has no Annots array yet, a new one is made and added; otherwise the link
            // joins the page's existing annotations.
            PdfArrayImpl annotations = document.GetArray(page.Dictionary["Annots"]);
            if (annotations == null)
            {
                annotations = new PdfArrayImpl();
                page.Dictionary.Add("Annots", annotations);
            }

            annotations.Add(annotation);
            // The page dictionary has changed, so it is marked modified.
            document.MarkAsModified(page.Dictionary);
            return annotation;
        }

        /// <summary>
        /// The action dictionary that opens the URI.
        /// </summary>
        public static PdfDictionaryImpl CreateUriAction(string uri)
        {
            PdfDictionaryImpl action = new PdfDictionaryImpl();
            action.Add("Type", PdfNameImpl.CreateFromRawValue("Action"));
            action.Add("S", PdfNameImpl.CreateFromRawValue("URI"));
            // The URI is stored as ASCII bytes, so characters outside ASCII become '?'.
            action.Add("URI", new PdfStringImpl(System.Text.Encoding.ASCII.GetBytes(uri)));
            return action;
        }
    }
}
