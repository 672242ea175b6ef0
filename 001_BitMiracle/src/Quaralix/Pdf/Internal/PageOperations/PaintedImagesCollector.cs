/*
 * Walks a page's content with a new PageOperationContext. For each image drawn, it keeps the
 * image's public object together with the CTM current at that moment, and returns the list in
 * drawing order. The save and restore calls do nothing here, because the context's own stack holds
 * the graphics state this device reads.
 */
using System.Collections.Generic;

using BitMiracle.Quaralix.Pdf.Internal.Images;

namespace BitMiracle.Quaralix.Pdf.Internal.PageOperations
{
    /// <summary>
    /// The device that only records where images are painted: each image with the CTM of its
    /// painting.
    /// </summary>
    internal sealed partial class PaintedImagesCollector : IDrawOutput
    {
        private readonly List<PdfPaintedImage> m_images = new List<PdfPaintedImage>();

        public static List<PdfPaintedImage> Collect(PageImpl page)
        {
            PaintedImagesCollector collector = new PaintedImagesCollector();
            CanvasPainter.DrawContents(page, collector, new PageOperationContext());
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
            // The CTM at this call maps the image's unit square onto the page, so it records where
            // the image is drawn and how large.
            m_images.Add(new PdfPaintedImage(image.Public, context.State.Ctm));
        }
    }
}
