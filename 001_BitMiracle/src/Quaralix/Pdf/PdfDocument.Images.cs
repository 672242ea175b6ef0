using System;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Images;

namespace BitMiracle.Quaralix.Pdf
{
    public sealed partial class PdfDocument
    {
        /// <summary>
        /// Adds the image in the file (BMP, GIF, PNG, JPEG, TIFF or JPEG 2000) to the document;
        /// of a multi-page TIFF, its first page.
        /// </summary>
        /// <param name="path">The path of the image file.</param>
        /// <returns>The image, for use with this document.</returns>
        public PdfImage AddImage(string path)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));

            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                return AddImage(stream);
        }

        /// <summary>
        /// Adds the image in the stream (BMP, GIF, PNG, JPEG, TIFF or JPEG 2000) to the document;
        /// of a multi-page TIFF, its first page. The stream is read from its start.
        /// </summary>
        /// <param name="image">The image file data.</param>
        /// <returns>The image, for use with this document.</returns>
        public PdfImage AddImage(Stream image)
        {
            return openFrames(image).GetFrameImage(0).Public;
        }

        /// <summary>
        /// Adds the image in the stream with the colour masked out: pixels of that colour are
        /// not painted.
        /// </summary>
        /// <param name="image">The image file data.</param>
        /// <param name="maskColor">The colour to mask.</param>
        /// <returns>The image, for use with this document.</returns>
        public PdfImage AddImage(Stream image, PdfColor maskColor)
        {
            if (maskColor == null)
                throw new ArgumentNullException(nameof(maskColor));

            ImageImpl result = openFrames(image).GetFrameImage(0);
            result.SetMaskColor(PdfColor.GetInternalColor(maskColor));
            return result.Public;
        }

        /// <summary>
        /// Adds the image in the stream with a bitonal mask image: where the mask is white the
        /// image is not painted.
        /// </summary>
        /// <param name="image">The image file data.</param>
        /// <param name="mask">The image file data of the mask, one bit per pixel.</param>
        /// <returns>The image, for use with this document.</returns>
        public PdfImage AddImage(Stream image, Stream mask)
        {
            if (mask == null)
                throw new ArgumentNullException(nameof(mask));

            ImageImpl result = openFrames(image).GetFrameImage(0);
            ImageImpl maskImage = openFrames(mask).GetFrameImage(0);
            maskImage.ConvertToStencilMask();
            result.MaskImage = maskImage;
            return result.Public;
        }

        /// <summary>
        /// Opens the image in the stream in the document: each of its frames (the pages of a
        /// multi-page TIFF) can then be used as an image of the document.
        /// </summary>
        /// <param name="image">The image file data.</param>
        /// <returns>The frames of the image.</returns>
        public PdfImageFrames OpenImage(Stream image)
        {
            return new PdfImageFrames(openFrames(image));
        }

        private ImageFramesImpl openFrames(Stream image)
        {
            if (image == null)
                throw new ArgumentNullException(nameof(image));

            return ImageFramesImpl.Open(InternalDocument, image);
        }
    }
}
