using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

[SuppressMessage("Major Code Smell", "S3881:\"IDisposable\" should be implemented correctly")]
internal class CachedImage : IDisposable
{
    private readonly Bitmap bitmap;

    /// <summary>
    /// Takes ownership of the bitmap decoded from an image.
    /// </summary>
    public CachedImage(Bitmap bitmap)
    {
        this.bitmap = bitmap;
    }

    public Bitmap Bitmap { get => bitmap; }

    public void Dispose()
    {
        bitmap.Dispose();
    }
}
