using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;

//! \brief Provides access to <c>System.Drawing.Imaging.BitmapData</c> fields of a <c>System.Drawing.Bitmap</c>,
//! and unlocks its resources when disposed.
[SuppressMessage("Major Code Smell", "S3881:\"IDisposable\" should be implemented correctly")]
internal class BitmapLock : IDisposable
{
    #region Fields

    //! \brief An instance of the <c>System.Drawing.Bitmap</c> class provided in the constructor.
    private readonly Bitmap bitmap;

    //! \brief An instance of the <c>System.Drawing.Imaging.BitmapData</c> class made by calling <c>System.Drawing.Bitmap.LockBits()</c> method.
    private readonly BitmapData data;

    #endregion

    #region Constructors and Destructors

    /// <summary>
    /// Locks the specified bitmap.
    /// </summary>
    /// <param name="bitmap">The bitmap to lock.</param>
    /// <param name="lockMode">A constant that specifies how to lock the bitmap.</param>
    public BitmapLock(Bitmap bitmap, ImageLockMode lockMode)
        : this(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height), lockMode, bitmap.PixelFormat)
    {
    }

    /// <summary>
    /// Locks the specified bitmap.
    /// </summary>
    /// <param name="bitmap">The bitmap to lock.</param>
    /// <param name="rect">The part of the bitmap to lock.</param>
    /// <param name="lockMode">A constant that specifies how to lock the bitmap.</param>
    /// <param name="pixelFormat">A constant that specifies the pixel format to lock the bitmap in.</param>
    public BitmapLock(Bitmap bitmap, Rectangle rect, ImageLockMode lockMode, PixelFormat pixelFormat)
    {
        this.bitmap = bitmap;
        // The lock is taken in the constructor, so callers have to dispose the object to unlock
        // the bitmap, usually through using.
        this.data = this.bitmap.LockBits(rect, lockMode, pixelFormat);
    }

    #endregion

    #region Properties

    //! \brief An instance of the <c>System.Drawing.Imaging.BitmapData</c> class made by calling <c>System.Drawing.Bitmap.LockBits()</c> method.
    public BitmapData Data => this.data;
    #endregion

    #region Implemented Interfaces

    #region IDisposable

    //! \brief Releases bitmap from locking.
    public void Dispose()
    {
        // Dispose is not guarded, so calling it a second time would try to unlock the bitmap
        // again.
        this.bitmap.UnlockBits(this.Data);
    }

    #endregion

    #endregion
}
