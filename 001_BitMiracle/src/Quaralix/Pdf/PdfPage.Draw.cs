/*
 * Draws a page onto an output device and works out which optional content stays hidden. Draw
 * builds one matrix from the crop box, the page rotation and the output resolution, and stores it
 * in a fresh PageOperationContext. It then calls setHiddenGroups, which fills the context's hidden
 * groups and their names. Next it clips to the crop box and paints the page contents, then each
 * annotation, through CanvasPainter. Every painter call shares that one context, so the hidden
 * groups must be set before any drawing starts.
 */
using System.Collections.Generic;

using BitMiracle.Quaralix.Pdf.Internal;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Pdf.Internal.PageOperations;

namespace BitMiracle.Quaralix.Pdf
{
    public sealed partial class PdfPage
    {
        /// <summary>
        /// Draws the page (its contents, then the normal appearances of its visible annotations)
        /// on the device. The device gets page space in pixels of the options' resolution: the
        /// crop box, turned by the page rotation, with the origin at its top left and y growing
        /// downwards.
        /// </summary>
        internal void Draw(IDrawOutput output, PdfDrawOptions options)
        {
            PageImpl page = InternalPage;
            IDocument document = page.Document;

            PdfBox crop = page.CropBox;
            double left = crop.Left;
            double right = crop.Right;
            double bottom = crop.Bottom;
            double top = crop.Top;

            // Each case maps the crop box corner that ends up top left to the origin and flips y.
            // In the default case x' = x - left and y' = top - y, so for a 0..612 by 0..792 crop
            // box, (0, 792) maps to (0, 0) and (612, 0) maps to (612, 792).
            PdfMatrix pageMatrix;
            switch (page.Rotation)
            {
                case PdfRotation.Rotate90:
                    pageMatrix = new PdfMatrix(0, 1, 1, 0, -bottom, -left);
                    break;

                case PdfRotation.Rotate180:
                    pageMatrix = new PdfMatrix(-1, 0, 0, 1, right, -bottom);
                    break;

                case PdfRotation.Rotate270:
                    pageMatrix = new PdfMatrix(0, -1, -1, 0, top, right);
                    break;

                default:
                    pageMatrix = new PdfMatrix(1, 0, 0, -1, -left, top);
                    break;
            }

            // This converts points to pixels. At 144 dpi the factor is 2, so a page 612 points
            // wide spans 1224 pixels.
            pageMatrix = PdfMatrix.Multiply(pageMatrix, new PdfMatrix(options.HorizontalResolution / 72, 0, 0,
                options.VerticalResolution / 72, 0, 0));

            PageOperationContext context = new PageOperationContext();
            context.State.Ctm = pageMatrix;
            // Patterns use the same page matrix as the contents, not whatever the CTM becomes
            // later.
            context.PatternMatrix = pageMatrix;
            setHiddenGroups(document, context);

            // The crop clip is given in page units through the context's CTM. It lives inside this
            // saved state, and the restore at the end removes it from the device.
            output.SaveGraphicsState();
            PagePath cropPath = new PagePath();
            cropPath.Rectangle(left, bottom, right - left, top - bottom);
            output.ClipPath(cropPath, false, false, context);

            CanvasPainter.DrawContents(page, output, context);

            // Entries that don't resolve to dictionaries are still passed on to DrawAnnotation,
            // which receives whatever GetDictionary returns.
            PdfArrayImpl annotations = document.GetArray(page.Dictionary["Annots"]);
            if (annotations != null)
            {
                for (int i = 0; i < annotations.Count; i++)
                    CanvasPainter.DrawAnnotation(document, document.GetDictionary(annotations[i]), output, context);
            }

            output.RestoreGraphicsState();
        }

        /// <summary>
        /// The optional content groups that the default configuration (/OCProperties /D) turns
        /// off.
        /// </summary>
        private void setHiddenGroups(IDocument document, PageOperationContext context)
        {
            PdfDocumentImpl documentImpl = document as PdfDocumentImpl;
            PdfDictionaryImpl catalog = documentImpl != null ? documentImpl.GetCatalog().Dictionary : null;
            PdfDictionaryImpl properties = catalog != null ? document.GetDictionary(catalog["OCProperties"]) : null;
            // Without a catalog, OCProperties, a D configuration or an OCGs array, the context
            // keeps its hidden groups unset and everything is drawn.
            if (properties == null)
                return;

            PdfDictionaryImpl config = document.GetDictionary(properties["D"]);
            PdfArrayImpl groups = document.GetArray(properties["OCGs"]);
            if (config == null || groups == null)
                return;

            HashSet<PdfObjectImpl> hidden = new HashSet<PdfObjectImpl>();
            PdfNameImpl baseState = document.GetName(config["BaseState"]);
            // With BaseState OFF, every group in OCGs starts hidden and the ON list shows groups
            // again. Any other or missing BaseState hides only the groups in the OFF list.
            if (baseState != null && baseState.Value == "OFF")
            {
                for (int i = 0; i < groups.Count; i++)
                    addGroup(document, hidden, groups[i]);

                PdfArrayImpl on = document.GetArray(config["ON"]);
                for (int i = 0; on != null && i < on.Count; i++)
                    hidden.Remove(document.GetDictionary(on[i]));
            }
            else
            {
                PdfArrayImpl off = document.GetArray(config["OFF"]);
                for (int i = 0; off != null && i < off.Count; i++)
                    addGroup(document, hidden, off[i]);
            }

            HashSet<string> names = new HashSet<string>();
            foreach (PdfObjectImpl group in hidden)
            {
                // The cast holds because addGroup adds only resolved dictionaries. A group without
                // a Name is hidden but adds no entry to the set of names.
                PdfObjectImpl name = ((PdfDictionaryImpl)group)["Name"];
                if (name != null)
                    names.Add(name.ToString());
            }

            context.HiddenGroups = hidden;
            context.HiddenGroupNames = names;
        }

        private static void addGroup(IDocument document, HashSet<PdfObjectImpl> hidden, PdfObjectImpl group)
        {
            // References that don't resolve to a dictionary are skipped.
            PdfDictionaryImpl dictionary = document.GetDictionary(group);
            if (dictionary != null)
                hidden.Add(dictionary);
        }
    }
}
