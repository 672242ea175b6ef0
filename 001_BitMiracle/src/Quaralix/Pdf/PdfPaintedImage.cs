using System;

using BitMiracle.Quaralix.Pdf.Internal;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// One painting of an image on a page: the image, and where and how it is drawn.
    /// </summary>
    public sealed partial class PdfPaintedImage
    {
        private readonly PdfImage m_image;
        private readonly PdfMatrix m_transformation;

        internal PdfPaintedImage(PdfImage image, PdfMatrix transformation)
        {
            if (image == null)
                throw new ArgumentNullException(nameof(image));

            m_image = image;
            m_transformation = transformation;
        }

        /// <summary>
        /// The painted image. An image painted several times is the same object each time.
        /// </summary>
        public PdfImage Image
        {
            get { return m_image; }
        }

        /// <summary>
        /// The matrix that maps the unit square of the image onto the page (the current
        /// transformation matrix when it was painted). Page space is the page's default user
        /// space: points, y going up.
        /// </summary>
        public PdfMatrix TransformationMatrix
        {
            get { return m_transformation; }
        }

        /// <summary>
        /// The upright rectangle the painted image covers, in page space (see
        /// <see cref="TransformationMatrix"/>): X and Y are its lower-left corner.
        /// </summary>
        public PdfRectangle Bounds
        {
            get { return MatrixUtils.TransformBounds(m_transformation, 0, 0, 1, 1); }
        }
    }
}
