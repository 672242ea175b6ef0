using System;
using System.Drawing;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// GDI/GDI+-specific extension methods for <see cref="PdfDocument"/> class.
    /// </summary>
    /// <hideExtensionMethodTarget />
    public static class PdfDocumentGdiExtensions
    {
        /// <overloads>
        /// <summary>
        /// Adds a new standard fonts to the collection.
        /// </summary>
        /// </overloads>
        /// <summary>
        /// Adds a new <see cref="PdfFont"/> which is easy-to-use replacement for GDI/GDI+ 
        /// <see cref="System.Drawing.Font"/> class.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="fontFace">A string representation of a font family name.</param>
        /// <param name="fontStyle">One of the <see cref="FontStyle"/> values.</param>
        /// <returns>A new <see cref="PdfFont"/> that represents the specified GDI font.</returns>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="fontFace"/> is a null reference (Nothing in Visual Basic).</para>
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <para><paramref name="fontFace"/> is <see cref="string.Empty" />.</para>
        /// </exception>
        public static PdfFont AddFont(this PdfDocument doc, string fontFace, FontStyle fontStyle)
        {
            // The internal document builds the font from the face name and style, and the result
            // is wrapped in the public PdfFont type. The null and empty checks on fontFace
            // described above are not made here, so they depend on GetGdiOrSystemFont.
            return PdfFont.Create(doc.InternalDocument.GetGdiOrSystemFont(fontFace, fontStyle));
        }

        /// <overloads>
        /// <summary>
        /// Adds a new system specific font to the collection.
        /// </summary>
        /// </overloads>
        /// <summary>
        /// Adds a new <see cref="PdfFont"/> which is easy-to-use replacement for system-specific font.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="font">GDI font.</param>
        /// <returns>A new <see cref="PdfFont"/> that represents the specified GDI font.</returns>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="font"/> is a null reference (Nothing in Visual Basic).</para>
        /// </exception>
        public static PdfFont AddFont(this PdfDocument doc, Font font)
        {
            // The font is passed through unchanged, and the null check described above is left to
            // GetGdiOrSystemFont. The returned PdfFont is tied to this document's internal
            // document, not to the Font object.
            PdfFont result = PdfFont.Create(doc.InternalDocument.GetGdiOrSystemFont(font));
            return result;
        }

        /// <overloads>
        /// <summary>
        /// Adds a new image to the collection.
        /// </summary>
        /// </overloads>
        /// <summary>
        /// Adds a new image.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="image">A GDI object stored the image.</param>
        /// <returns>A new <see cref="PdfImage"/> that represents the specified GDI image.</returns>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="image" /> is a null reference (Nothing in Visual Basic).</para>
        /// </exception>
        public static PdfImage AddImage(this PdfDocument doc, Image image)
        {
            // The image is converted by the internal document, and only the wrapper is returned.
            // Null and invalid-image handling described above comes from GetPdfImage, not from
            // this method.
            return PdfImage.Create(doc.InternalDocument.GetPdfImage(image));
        }

        /// <summary>
        /// Adds a new image.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="image">A system object stored the image.</param>
        /// <param name="maskColor">Specifies the color that should be treated as fully transparent.</param>
        /// <returns>
        /// A new <see cref="PdfImage"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="image" /> is a null reference (Nothing in Visual Basic).</para>
        /// </exception>
        /// <exception cref="NotSupportedException">
        /// <para>Reducing number of image bits per sample is not supported.</para>
        /// </exception>
        public static PdfImage AddImage(this PdfDocument doc, Image image, PdfColor maskColor)
        {
            // The public PdfColor is turned into the internal colour type before the call, because
            // the internal document only accepts its own colour representation. Any
            // bits-per-sample limit is enforced inside GetPdfImage.
            return PdfImage.Create(doc.InternalDocument.GetPdfImage(image, PdfColor.GetInternalColor(maskColor)));
        }

        /// <summary>
        /// Adds a new masked image to the collection.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="image">A system  object stored the image.</param>
        /// <param name="mask">A system object stored the image mask.</param>
        /// <returns>
        /// A new <see cref="PdfImage"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="image" /> is a null reference (Nothing in Visual Basic).</para> -or-
        /// <para><paramref name="mask" /> is a null reference (Nothing in Visual Basic).</para>
        /// <para><paramref name="image" /> is a not valid image.</para> -or-
        /// <para><paramref name="image" /> has bits per sample greater than or equals to 16.</para> -or-
        /// <para><paramref name="image" /> and <paramref name="mask" /> di not have same dimensions</para>
        /// </exception>
        /// <exception cref="InvalidImageException">
        /// <para>Reducing number of image bits per sample is not supported.</para>
        /// </exception>
        public static PdfImage AddImage(this PdfDocument doc, Image image, Image mask)
        {
            // Both images go to the internal document together, so the checks on size, bit depth
            // and null from the exception list happen there. This method does not compare
            // dimensions itself.
            return PdfImage.Create(doc.InternalDocument.GetPdfImage(image, mask));
        }

        /// <summary>
        /// Opens the specified GDI image for reading frames one by one.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="image">A GDI object stored the image.</param>
        /// <returns>An object which allows to read frames from the opened image.</returns>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="image" /> is a null reference (Nothing in Visual Basic).</para>
        /// </exception>
        /// <exception cref="InvalidImageException">
        /// <para><paramref name="image" /> is a not valid image.</para>
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// <para>Object is disposed</para>
        /// </exception>
        /// <seealso cref="PdfImage"/>
        public static PdfImageFrames OpenImage(this PdfDocument doc, Image image)
        {
            // The returned PdfImageFrames reads frames from the opened image on demand. The
            // disposal and validity errors listed above come from the internal OpenImage call.
            return PdfImageFrames.Create(doc.InternalDocument.OpenImage(image));
        }
    }
}
