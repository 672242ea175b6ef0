/*
 * Loads a Bitmap from a stream, choosing between GDI+ through Image.FromStream and a LibTiff-based
 * TIFF decoder. By default GDI+ is tried first and the TIFF decoder is used only as a fallback.
 * With forceDecode the order is reversed. GDI+ results are also re-decoded when shallDecodeImage
 * matches the OS version and TIFF compression value. The stream must be seekable, since it is
 * rewound to position 0 before the TIFF decoder runs and before the GDI+ retry.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using BitMiracle.Quaralix.Pdf.Internal.Images.TiffRelated;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    internal static class BitmapLoader
    {
        /// <summary>
        /// Shared shape of both loaders, so loadBitmapWithFallback can try them in either order.
        /// </summary>
        private delegate Bitmap ImageLoadHandler(Stream stream);

        private static readonly LogWrapper Log = new LogWrapper("BitmapLoader");

        public static Bitmap FromStream(Stream stream, bool forceDecode = false)
        {
            if (forceDecode)
            {
                // A null result means the stream lacks the TIFF marker, so the stream is rewound
                // and GDI+ gets the only attempt.
                Bitmap decoded = loadBitmapWithFallback(stream, getLibTiffDecodedImage, getGdiImage);
                if (decoded != null)
                    return decoded;

                stream.Position = 0;
                return getGdiImage(stream);
            }

            Image image = loadBitmapWithFallback(stream, getGdiImage, getLibTiffDecodedImage);
            if (!shallDecodeImage(image))
                return (Bitmap) image;

            // The GDI+ image is discarded and the same stream is decoded again from its start by
            // the TIFF loader.
            image.Dispose();
            return getLibTiffDecodedImage(stream);
        }
        
        /// <summary>
        /// Only ArgumentException triggers the fallback. If the fallback returns null, the main
        /// loader's exception is rethrown; an exception from the fallback propagates instead.
        /// </summary>
        private static Bitmap loadBitmapWithFallback(Stream stream, ImageLoadHandler main, ImageLoadHandler fallback)
        {
            try
            {
                return main(stream);
            }
            catch (ArgumentException)
            {
                Bitmap result = fallback(stream);
                if (result != null)
                    return result;

                throw;
            }
        }
        
        private static bool shallDecodeImage(Image image)
        {
            OperatingSystem os = Environment.OSVersion;
            const int win7Major = 6;
            const int win7Minor = 0;
            // Decoding applies only on Win32NT with version 6.0 exactly; all other systems keep
            // the GDI+ image.
            if (os.Platform != PlatformID.Win32NT || (os.Version.Major != win7Major || os.Version.Minor != win7Minor))
            {
                return false;
            }

            if (!ImageFormat.Tiff.Equals(image.RawFormat))
                return false;

            int compressionTypeOJPEG = 4;
            int compression = getCompressionType(image);
            return (compression == compressionTypeOJPEG);
        }
        
        private static int getCompressionType(Image image)
        {
            const int compressionTag = 259;

            // Reads the compression tag's value from the first two bytes of its property,
            // interpreted as a 16-bit integer.
            int index = Array.IndexOf(image.PropertyIdList, compressionTag);
            PropertyItem compressionProperty = image.PropertyItems[index];
            return BitConverter.ToInt16(compressionProperty.Value, 0);
        }

        private static Bitmap getGdiImage(Stream stream)
        {
            try
            {
                return (Bitmap) Image.FromStream(stream);
            }
            catch (ArgumentException ex)
            {
                Log.Error("Failed to load image using Bitmap class", ex);
                throw;
            }
        }
        
        /// <summary>
        /// Checks the first four bytes for the TIFF marker and returns null for non-TIFF data,
        /// which lets callers fall through. Load failures are logged and rethrown.
        /// </summary>
        private static Bitmap getLibTiffDecodedImage(Stream stream)
        {
            byte[] signature = new byte[4];
            stream.Position = 0;
            stream.Read(signature, 0, signature.Length);
            if (!TiffImage.ProbeFileMarker(signature))
                return null;

            Log.Warn("Image appears to be in TIFF format. Will try to convert the image.");
            try
            {
                return TiffLoader.FromTiffStream(stream);
            }
            catch (ArgumentException ex)
            {
                Log.Error("Failed to load TIFF image", ex);
                throw;
            }
        }
    }
}
