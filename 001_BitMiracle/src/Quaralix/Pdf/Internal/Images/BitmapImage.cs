/*
 * Decodes one system-readable bitmap into the active frame's image. Pixels are locked as 32-bit
 * ARGB, then split into Flate-compressed RGB samples and an alpha array that becomes a stencil or
 * soft mask. Only frame 0 is accepted.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Images
{
    /// <summary>
    /// An image file the system decodes (BMP, GIF, …): its pixels become 8-bit RGB samples,
    /// and its transparency a stencil mask (fully transparent pixels only) or a soft mask.
    /// </summary>
    internal partial class BitmapImage : ImageFramesImpl
    {
        public BitmapImage(IDocument document)
            : base(document)
        {
        }

        public override void LoadFrame(int index)
        {
            // Only frame 0 exists; any other index is rejected.
            if (index != 0)
                throw new ArgumentOutOfRangeException("index");

            Bitmap bitmap;
            try
            {
                bitmap = BitmapLoader.FromStream(m_stream);
            }
            catch (ArgumentException e)
            {
                // A stream the system cannot decode raises ArgumentException, which is rethrown as
                // UnsupportedImageException with the cause kept.
                throw new UnsupportedImageException("Unsupported or invalid image.", e);
            }

            using (bitmap)
            {
                int width = bitmap.Width;
                int height = bitmap.Height;
                byte[] argb = new byte[width * height * 4];
                Rectangle rect = new Rectangle(0, 0, width, height);
                // Locking as 32bppArgb gives one byte layout whatever the source pixel format, so
                // the split below need not branch on format.
                using (BitmapLocker locker = new BitmapLocker(bitmap, rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb))
                {
                    // Rows are copied one at a time because Stride can exceed width * 4; the
                    // address is computed in 64 bits.
                    for (int y = 0; y < height; y++)
                        Marshal.Copy(new IntPtr(locker.ImageData.Scan0.ToInt64() + (long)y * locker.ImageData.Stride), argb, y * width * 4, width * 4);
                }

                byte[] rgb = new byte[width * height * 3];
                byte[] alpha = new byte[width * height];
                bool transparent = false;
                bool partlyTransparent = false;
                for (int i = 0; i < width * height; i++)
                {
                    // The locked bytes are B, G, R, A.
                    rgb[i * 3] = argb[i * 4 + 2];
                    rgb[i * 3 + 1] = argb[i * 4 + 1];
                    rgb[i * 3 + 2] = argb[i * 4];
                    alpha[i] = argb[i * 4 + 3];
                    // Any alpha below 255 marks the image transparent; only values strictly
                    // between 0 and 255 mark it partly transparent.
                    transparent |= alpha[i] != 255;
                    partlyTransparent |= alpha[i] != 255 && alpha[i] != 0;
                }

                ImageImpl image = ActiveFrame.Image;
                image.Width = width;
                image.Height = height;
                image.BitsPerComponent = 8;
                image.ColorSpace = PdfNameImpl.CreateFromName("DeviceRGB");
                image.DpiX = bitmap.HorizontalResolution;
                image.DpiY = bitmap.VerticalResolution;
                image.DictionaryStream.SetStream(m_document, ImageCodecs.EncodeFlate(m_document, rgb), Filter.FlateDecode);

                // A soft mask is used when any pixel is partly transparent; alphas of only 0 and
                // 255 need just a stencil mask, and a fully opaque bitmap gets no mask.
                if (partlyTransparent)
                    image.SoftMaskImage = createAlphaMask(width, height, alpha, false);
                else if (transparent)
                    image.MaskImage = createAlphaMask(width, height, alpha, true);
            }
        }

        protected override void constructFrames()
        {
        }
    }
}
