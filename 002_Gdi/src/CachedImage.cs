using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;

[SuppressMessage("Major Code Smell", "S3881:\"IDisposable\" should be implemented correctly")]
internal class CachedImage : IDisposable
{
    private readonly Stream stream;
    private readonly Bitmap bitmap;

    /// <summary>
    /// Takes ownership of the stream. If decoding fails, the stream is disposed before the
    /// exception is rethrown.
    /// </summary>
    public CachedImage(Stream s, bool canDrawStream, bool isRGB, ILayerFactory log)
    {
        stream = s;

        try
        {
            bitmap = ImageDecoder.Decode(s, canDrawStream, isRGB, log);
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    public Bitmap Bitmap { get => bitmap; }

    public void Dispose()
    {
        // The null check is needed because Dispose can run from the constructor before the bitmap
        // has been assigned.
        bitmap?.Dispose();
        stream.Dispose();
    }
}
