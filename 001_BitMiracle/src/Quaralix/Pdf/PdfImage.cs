using System;

using BitMiracle.Quaralix.Pdf.Internal.Images;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// An image of a PDF document.
    /// </summary>
    public sealed partial class PdfImage
    {
        private const int DefaultQuality = 75;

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

        /// <summary>
        /// Encodes the image data again with CCITT Group 4 fax. An image of more than one bit
        /// per pixel is made bilevel first. Every page that shows the image shows the new data.
        /// </summary>
        public void RecompressWithGroup4Fax()
        {
            m_image.RecompressWithGroup4Fax();
        }

        /// <summary>
        /// Encodes the image data again with JPEG 2000. Every page that shows the image shows
        /// the new data.
        /// </summary>
        /// <param name="quality">The quality, from 1 (smallest data) to 100 (lossless).</param>
        public void RecompressWithJpeg2000(int quality)
        {
            checkQuality(quality);
            m_image.RecompressWithJpeg2000(quality);
        }

        /// <summary>
        /// Scales the image to the new size in pixels and encodes it with the compression
        /// (<see cref="PdfImageCompression.Group4Fax"/>, <see cref="PdfImageCompression.Jpeg"/>,
        /// <see cref="PdfImageCompression.Jpeg2000"/> or <see cref="PdfImageCompression.Flate"/>),
        /// at quality 75 for JPEG and JPEG 2000. Every page that shows the image shows the new
        /// one, at the same place and size on the page.
        /// </summary>
        public void ResizeTo(int width, int height, PdfImageCompression compression)
        {
            ResizeTo(width, height, compression, DefaultQuality);
        }

        /// <summary>
        /// Scales the image to the new size in pixels and encodes it with the compression
        /// (<see cref="PdfImageCompression.Group4Fax"/>, <see cref="PdfImageCompression.Jpeg"/>,
        /// <see cref="PdfImageCompression.Jpeg2000"/> or <see cref="PdfImageCompression.Flate"/>).
        /// Every page that shows the image shows the new one, at the same place and size on the
        /// page.
        /// </summary>
        /// <param name="width">The new width, in pixels.</param>
        /// <param name="height">The new height, in pixels.</param>
        /// <param name="compression">The compression of the new data.</param>
        /// <param name="quality">The quality of JPEG and JPEG 2000, from 1 to 100; for Flate
        /// it is not used.</param>
        public void ResizeTo(int width, int height, PdfImageCompression compression, int quality)
        {
            checkQuality(quality);
            m_image.ResizeTo(width, height, compression, quality);
        }

        internal ImageImpl InternalImage
        {
            get { return m_image; }
        }

        private static void checkQuality(int quality)
        {
            if (quality < 1 || quality > 100)
                throw new ArgumentOutOfRangeException(nameof(quality));
        }
    }
}
