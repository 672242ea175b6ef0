/*
 * Locks a bitmap's pixels when constructed and unlocks them on Dispose, so a using block bounds
 * direct pixel access; callers read the locked buffer through ImageData in between.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace BitMiracle.Quaralix.Pdf.Internal.Images
{
    /// <summary>
    /// Wrapper around Bitmap and BitmapData. Used for unlocking bitmap in
    /// conveninent way.
    /// </summary>
    internal class BitmapLocker : IDisposable
    {
        private Bitmap m_bitmap;

        private BitmapData m_bitmapData;

        /// <summary>
        /// Locks the whole bitmap, keeping its own pixel format.
        /// </summary>
        public BitmapLocker(Bitmap bitmap, ImageLockMode mode)
            : this(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height), mode, bitmap.PixelFormat)
        {
        }

        public BitmapLocker(Bitmap bitmap, Rectangle rect, ImageLockMode mode, PixelFormat format)
        {
            m_bitmap = bitmap;
            m_bitmapData = m_bitmap.LockBits(rect, mode, format);
        }

        public BitmapData ImageData
        {
            get
            {
                return m_bitmapData;
            }
        }

        public void Dispose()
        {
            // Releases the lock taken in the constructor, after which ImageData should not be
            // read.
            m_bitmap.UnlockBits(m_bitmapData);
        }
    }
}
