using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace BitMiracle.Quaralix.Pdf.Gdi
{
    /// <summary>
    /// Contains extension methods for <see cref="PdfDocument"/>.
    /// </summary>
    public static class PdfDocumentGdiExtensions
    {
        /// <summary>
        /// Adds a font to document.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="fontFace">The font face.</param>
        /// <param name="fontStyle">A <see cref="FontStyle"/> that represents the font style.</param>
        /// <returns>An instance of <see cref="PdfFont"/> class for use with this document.</returns>
        public static PdfFont AddFont(this PdfDocument doc, string fontFace, FontStyle fontStyle)
        {
            // The font arguments themselves are not checked here; they pass straight through to
            // the document.
            if (doc == null)
                throw new ArgumentNullException(nameof(doc));

            // Each style flag is tested on its own, so a combined style such as Bold | Italic sets
            // both values.
            bool bold = (fontStyle & FontStyle.Bold) == FontStyle.Bold;
            bool italic = (fontStyle & FontStyle.Italic) == FontStyle.Italic;
            bool underline = (fontStyle & FontStyle.Underline) == FontStyle.Underline;
            bool strikeout = (fontStyle & FontStyle.Strikeout) == FontStyle.Strikeout;

            return doc.AddFont(fontFace, bold, italic, underline, strikeout);
        }

        /// <summary>
        /// Adds a font to document.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="font">The font to add.</param>
        /// <returns>An instance of <see cref="PdfFont"/> class for use with this document.</returns>
        public static PdfFont AddFont(this PdfDocument doc, Font font)
        {
            if (font == null)
                throw new ArgumentNullException(nameof(font));

            // Only the font's name and style are carried over; its size has no part in the result.
            return AddFont(doc, font.Name, font.Style);
        }

        /// <summary>
        /// Adds an image to document.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="image">The image to add.</param>
        /// <returns>An instance of <see cref="PdfImage"/> class for use with this document.</returns>
        public static PdfImage AddImage(this PdfDocument doc, Image image)
        {
            // The image is checked for null inside CreateImageStream, and that check runs before
            // the document call.
            if (doc == null)
                throw new ArgumentNullException(nameof(doc));
            
            // The temporary stream is disposed once the document has read it, even when AddImage
            // throws.
            using (Stream imageStream = CreateImageStream(image))
                return doc.AddImage(imageStream);
        }

        /// <summary>
        /// Adds an image to document.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="image">The image to add.</param>
        /// <param name="maskColor">The color to mask.</param>
        /// <returns>An instance of <see cref="PdfImage"/> class for use with this document.</returns>
        public static PdfImage AddImage(this PdfDocument doc, Image image, PdfColor maskColor)
        {
            if (doc == null)
                throw new ArgumentNullException(nameof(doc));
            
            using (Stream imageStream = CreateImageStream(image))
                return doc.AddImage(imageStream, maskColor);
        }

        /// <summary>
        /// Adds a masked image to document.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="image">The image to add.</param>
        /// <param name="mask">The mask.</param>
        /// <returns>An instance of <see cref="PdfImage"/> class for use with this document.</returns>
        public static PdfImage AddImage(this PdfDocument doc, Image image, Image mask)
        {
            if (doc == null)
                throw new ArgumentNullException(nameof(doc));

            // The mask must be non-null here because its PixelFormat is read before
            // CreateImageStream gets the chance to check it.
            if (mask == null)
                throw new ArgumentNullException(nameof(mask));

            // 1bpp, indexed pixel format -- check https://msdn.microsoft.com/en-us/library/system.drawing.pixelformat.aspx
            if (mask.PixelFormat != PixelFormat.Format1bppIndexed)
            {
                // Only 1bpp indexed masks are accepted; any other format is rejected before either
                // image is encoded.
                throw new PdfException(
                    "Invalid mask image. " +
                    "Mask image should be bitonal, i.e. have PixelFormat = PixelFormat.Format1bppIndexed.");
            }

            // Both streams are disposed when the call returns. If the second stream fails to
            // build, the first is still disposed by the using statement.
            using (Stream imageStream = CreateImageStream(image), maskStream = CreateImageStream(mask))
                return doc.AddImage(imageStream, maskStream);
        }

        /// <summary>
        /// Opens an image in the document.
        /// </summary>
        /// <param name="doc">The document to work with.</param>
        /// <param name="image">The image to open.</param>
        /// <returns>
        /// <c>PdfImageFrames</c> that represents the image with all its frames.
        /// </returns>
        [SuppressMessage("Documentation", "CA1200:Avoid using cref tags with a prefix")]
        public static PdfImageFrames OpenImage(this PdfDocument doc, Image image)
        {
            if (doc == null)
                throw new ArgumentNullException(nameof(doc));
            
            using (Stream imageStream = CreateImageStream(image))
                return doc.OpenImage(imageStream);
        }

        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:Element should begin with upper-case letter")]
        [SuppressMessage("Style", "IDE1006:Naming Styles")]
        private static Stream CreateImageStream(Image image)
        {
            if (image == null)
                throw new ArgumentNullException(nameof(image));
            
            // The caller owns the returned stream and has to dispose it.
            MemoryStream stream = new MemoryStream();
            ImageFormat format = image.RawFormat;
            // Any raw format outside GIF, JPEG, PNG, TIFF and BMP, such as a metafile or an
            // in-memory bitmap, is re-encoded as PNG.
            if (!format.Equals(ImageFormat.Gif) &&
                !format.Equals(ImageFormat.Jpeg) &&
                !format.Equals(ImageFormat.Png) &&
                !format.Equals(ImageFormat.Tiff) &&
                !format.Equals(ImageFormat.Bmp))
            {
                format = ImageFormat.Png;
            }

            try
            {
                // If the save fails, the half-written stream is disposed before the exception is
                // rethrown, so nothing leaks.
                image.Save(stream, format);
            }
            catch
            {
                stream.Dispose();
                throw;
            }

            // The position is rewound so the consumer reads from the first byte instead of the
            // end.
            stream.Position = 0;
            return stream;
        }
    }
}
