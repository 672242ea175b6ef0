/*
 * Turns an image stream into a Bitmap using either GDI+ or a TIFF decoder. Decode picks the order:
 * TIFF first when it is both allowed and preferred, GDI+ alone when TIFF is not allowed, and
 * otherwise GDI+ first with TIFF as the fallback. A loader counts as failed only when it throws
 * ArgumentException, and both loaders log such a failure and rethrow it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

internal static class ImageDecoder
{
    public static Bitmap Decode(Stream stream, bool allowTiffDecoder, bool preferTiffDecoder, ILayerFactory layerFactory)
    {
        if (allowTiffDecoder && preferTiffDecoder)
            return LoadWithFallback(stream, LoadTiff, LoadBitmap, layerFactory);

        if (!allowTiffDecoder)
            return LoadBitmap(stream, layerFactory);

        Bitmap bitmap = LoadWithFallback(stream, LoadBitmap, LoadTiff, layerFactory);

        // A GDI+ result is kept except on Windows NT 6.0 for a TIFF whose compression tag is 4
        // (CCITT Group 4); that bitmap is disposed and the stream is decoded again by the TIFF
        // decoder, which rewinds the stream itself.
        if (!NeedsTiffDecoder(bitmap))
            return bitmap;

        bitmap.Dispose();
        return LoadTiff(stream, layerFactory);
    }

    private static Bitmap LoadWithFallback(Stream stream, DecodeFunc imageLoader, DecodeFunc fallbackLoader, ILayerFactory layerFactory)
    {
        try
        {
            return imageLoader(stream, layerFactory);
        }
        catch (ArgumentException)
        {
            // The failed loader may have read part of the stream, so the stream is rewound before
            // the fallback starts.
            stream.Position = 0;
            return fallbackLoader(stream, layerFactory);
        }
    }

    private static bool NeedsTiffDecoder(Image image)
    {
        OperatingSystem os = Environment.OSVersion;
        if (os.Platform != PlatformID.Win32NT || os.Version.Major != 6 ||
            os.Version.Minor != 0)
        {
            return false; // Only Windows Vista
        }

        if (!ImageFormat.Tiff.Equals(image.RawFormat))
            return false;

        // https://msdn.microsoft.com/en-us/library/system.drawing.imaging.imagefile.aspx
        // Compression: An unsigned integer that specifies the type of compression for the bitmap. 
        // Compression value 4 is CCITT Group 4 compression.
        return GetCompression(image) == 4;
    }

    private static int GetCompression(Image image)
    {
        const int CompressionTagId = 259;
        int index = Array.IndexOf(image.PropertyIdList, CompressionTagId);
        PropertyItem item = image.PropertyItems[index];
        // The first two bytes of the compression tag's value are read as a 16-bit integer.
        short compression = BitConverter.ToInt16(item.Value, 0);
        return compression;
    }

    private static Bitmap LoadBitmap(Stream stream, ILayerFactory layerFactory)
    {
        try
        {
            return (Bitmap)Image.FromStream(stream);
        }
        catch (ArgumentException exception)
        {
            Log.Error(GetLogger(layerFactory), exception, "Failed to load image using Bitmap class.");
            throw;
        }
    }

    private static Bitmap LoadTiff(Stream stream, ILayerFactory layerFactory)
    {
        byte[] header = new byte[4];
        stream.Position = 0;
        stream.Read(header, 0, header.Length);

        // An ArgumentException here lets LoadWithFallback treat a non-TIFF stream like any other
        // failed decode and try the other loader.
        if (!TiffHeader.IsValid(header))
            throw new ArgumentException("Not a TIFF image");

        try
        {
            return TiffDecoder.DecodeTiff(stream, layerFactory);
        }
        catch (ArgumentException exception)
        {
            Log.Error(GetLogger(layerFactory), exception, "Failed to load TIFF image.");
            throw;
        }
    }

    private static Logger GetLogger(ILayerFactory layerFactory)
    {
        return Log.GetLogger(layerFactory, "BitmapLoader");
    }

    private delegate Bitmap DecodeFunc(Stream stream, ILayerFactory layerFactory);
}
