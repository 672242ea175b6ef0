using System.Collections.Generic;

using BitMiracle.Quaralix.Pdf.Internal.Images;
using BitMiracle.Quaralix.Pdf.Internal.Parsing;

namespace BitMiracle.Quaralix.Pdf.Internal.PageOperations
{
    /// <summary>
    /// The device that only records where images are painted: each image with the CTM of its
    /// painting.
    /// </summary>
    internal sealed partial class PaintedImagesCollector : IDrawOutput
    {
        private readonly List<PdfPaintedImage> m_images = new List<PdfPaintedImage>();

        public List<PdfPaintedImage> Images
        {
            get { return m_images; }
        }

        public static List<PdfPaintedImage> Collect(PageImpl page)
        {
            IDocument document = page.Document;
            ResourceDictionary resources = null;
            Objects.PdfDictionaryImpl resourcesDictionary = document.GetDictionary(page.GetInheritable("Resources"));
            if (resourcesDictionary != null)
            {
                // The container is the page only when the page holds the entry itself; an
                // inherited dictionary would be copied before any change.
                Objects.PdfDictionaryImpl container = page.Dictionary["Resources"] != null ? page.Dictionary : null;
                resources = new ResourceDictionary(page.Dictionary, container, resourcesDictionary);
            }

            List<PageOperation> operations = ContentStreamParser.ReadContents(document, page.Contents);

            PaintedImagesCollector collector = new PaintedImagesCollector();
            CanvasPainter.Draw(document, resources, operations, collector, new PageOperationContext());
            return collector.m_images;
        }

        public void SaveGraphicsState()
        {
        }

        public void RestoreGraphicsState()
        {
        }

        public void SaveEssentialState()
        {
        }

        public void RestoreEssentialState()
        {
        }

        public void DrawImage(ImageImpl image, PageOperationContext context)
        {
            m_images.Add(new PdfPaintedImage(image.Public, context.State.Ctm));
        }
    }
}
