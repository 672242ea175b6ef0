using System;

using BitMiracle.Quaralix.Pdf.Internal.Images;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// An image of a PDF document.
    /// </summary>
    public sealed partial class PdfImage
    {
        private readonly ImageImpl m_image;

        internal PdfImage(ImageImpl image)
        {
            if (image == null)
                throw new ArgumentNullException(nameof(image));

            m_image = image;
        }

        /// <summary>
        /// The width of the image, in pixels.
        /// </summary>
        public int Width
        {
            get { return m_image.Width; }
        }

        /// <summary>
        /// The height of the image, in pixels.
        /// </summary>
        public int Height
        {
            get { return m_image.Height; }
        }

        /// <summary>
        /// The number of colour components per pixel (1 for a stencil mask; 0 when the image
        /// gives no colour space, as a JPEG 2000 image may).
        /// </summary>
        public int ComponentCount
        {
            get { return m_image.ComponentCount; }
        }

        /// <summary>
        /// The number of bits per colour component (1 for a stencil mask; 0 when the image does
        /// not give it, as a JPEG 2000 image may).
        /// </summary>
        public int BitsPerComponent
        {
            get { return m_image.BitsPerComponent; }
        }

        /// <summary>
        /// True when the image is a stencil mask.
        /// </summary>
        public bool IsMask
        {
            get { return m_image.IsMask; }
        }

        /// <summary>
        /// The mask image of this image: its stencil mask, or else its soft mask. Null when it
        /// has neither.
        /// </summary>
        public PdfImage Mask
        {
            get
            {
                ImageImpl mask = m_image.MaskImage ?? m_image.SoftMaskImage;
                return mask != null ? mask.Public : null;
            }
        }

        /// <summary>
        /// The compression of the image data.
        /// </summary>
        public PdfImageCompression Compression
        {
            get { return m_image.Compression; }
        }

        internal ImageImpl InternalImage
        {
            get { return m_image; }
        }
    }
}
