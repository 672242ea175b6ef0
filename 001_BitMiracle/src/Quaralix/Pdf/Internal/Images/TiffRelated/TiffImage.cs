/*
 * Turns each directory of a TIFF stream into a PDF image frame. constructFrames opens the stream
 * once to create one empty frame per directory. LoadFrame later reopens it, selects the requested
 * directory and fills ActiveFrame.Image with size, resolution, colour space and Flate-compressed
 * samples. The page layout picks one of three paths: 1-bit single-channel grey stays packed, 8-bit
 * separated strip data is cut to four CMYK channels, and anything else is decoded by the library
 * to RGBA and stored as RGB with an optional alpha soft mask. ProbeFileMarker recognises TIFF data
 * by its leading bytes.
 */
using System;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.LibTiff.Classic;

namespace BitMiracle.Quaralix.Pdf.Internal.Images.TiffRelated
{
    /// <summary>
    /// A TIFF file, each directory (page) a frame. Bilevel pages become 1-bit grey images, CMYK
    /// pages CMYK images, and the other pages 8-bit RGB images (with a soft mask when they have
    /// alpha), read through the TIFF library, which undoes each compression it knows.
    /// </summary>
    internal partial class TiffImage : ImageFramesImpl
    {
        private static readonly byte[] LittleEndianMarker = { 0x49, 0x49, 0x2A, 0x00 };
        private static readonly byte[] BigEndianMarker = { 0x4D, 0x4D, 0x00, 0x2A };

        public TiffImage(IDocument document)
            : base(document)
        {
        }

        /// <summary>
        /// Returns true when marker starts with either of the two headers over their full length.
        /// </summary>
        public static bool ProbeFileMarker(byte[] marker)
        {
            return Utils.ArePartiallyEqual(marker, LittleEndianMarker, LittleEndianMarker.Length) ||
                Utils.ArePartiallyEqual(marker, BigEndianMarker, BigEndianMarker.Length);
        }

        /// <summary>
        /// The stream is opened afresh on every call, so frames can be loaded in any order; an
        /// index the directory list lacks makes SetDirectory fail and throws.
        /// </summary>
        public override void LoadFrame(int index)
        {
            using (Tiff tif = ImageCodecs.OpenTiff(m_document, m_stream, "r"))
            {
                if (!tif.SetDirectory((short)index))
                    throw new UnsupportedImageException("TIFF data is invalid.");

                // Unlike the tags read below, width and height are read without a default.
                int width = tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                int height = tif.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                int samplesPerPixel = getInt(tif, TiffTag.SAMPLESPERPIXEL, 1);
                int bitsPerSample = getInt(tif, TiffTag.BITSPERSAMPLE, 1);
                // A missing Photometric tag is taken as min-is-white, so a 1-bit page without it
                // shows 0 bits as white.
                Photometric photometric = (Photometric)getInt(tif, TiffTag.PHOTOMETRIC, (int)Photometric.MINISWHITE);

                ImageImpl image = ActiveFrame.Image;
                image.Width = width;
                image.Height = height;
                // A missing resolution tag comes back from getFloat as 0.
                image.DpiX = getFloat(tif, TiffTag.XRESOLUTION);
                image.DpiY = getFloat(tif, TiffTag.YRESOLUTION);

                byte[] samples;
                // Packed rows are copied as they are, each padded to a whole byte (width 10 gives
                // 2 bytes per row); min-is-white data keeps its bits and gets a [1 0] decode array
                // so the PDF reads 0 as white.
                if (samplesPerPixel == 1 && bitsPerSample == 1 && (photometric == Photometric.MINISBLACK || photometric == Photometric.MINISWHITE))
                {
                    samples = ImageCodecs.ReadScanlines(tif, (width + 7) / 8, height);
                    image.BitsPerComponent = 1;
                    image.ColorSpace = PdfNameImpl.CreateFromName("DeviceGray");
                    if (photometric == Photometric.MINISWHITE)
                        image.DecodeArray = PdfArrayImpl.FromDoubles(new double[] { 1, 0 });
                }
                else if (samplesPerPixel >= 4 && bitsPerSample == 8 && photometric == Photometric.SEPARATED && !tif.IsTiled())
                {
                    // Channels beyond four are dropped: with 5 samples per pixel, pixel i starts
                    // at byte i*5 and its first four bytes go to i*4.
                    byte[] scanlines = ImageCodecs.ReadScanlines(tif, width * samplesPerPixel, height);
                    samples = new byte[width * height * 4];
                    for (int i = 0; i < width * height; i++)
                        Buffer.BlockCopy(scanlines, i * samplesPerPixel, samples, i * 4, 4);

                    image.BitsPerComponent = 8;
                    image.ColorSpace = PdfNameImpl.CreateFromName("DeviceCMYK");
                }
                else
                {
                    // checked makes an oversized width × height throw OverflowException instead of
                    // sizing the buffer from a wrapped product.
                    int[] raster = new int[checked(width * height)];
                    // The library converts every remaining layout to packed RGBA ints, oriented
                    // top-left so rows come out in PDF order.
                    if (!tif.ReadRGBAImageOriented(width, height, raster, Orientation.TOPLEFT, false))
                        throw new UnsupportedImageException("TIFF data is invalid.");

                    samples = new byte[width * height * 3];
                    byte[] alpha = new byte[width * height];
                    bool transparent = false;
                    for (int i = 0; i < raster.Length; i++)
                    {
                        // Red is the low byte, then green, blue and alpha in the high byte;
                        // 0xFF0000FF gives red 255, green 0, blue 0, alpha 255.
                        int pixel = raster[i];
                        samples[i * 3] = (byte)pixel;
                        samples[i * 3 + 1] = (byte)(pixel >> 8);
                        samples[i * 3 + 2] = (byte)(pixel >> 16);
                        alpha[i] = (byte)(pixel >> 24);
                        // A soft mask is made only when at least one pixel is not fully opaque, so
                        // opaque pages carry none.
                        transparent |= alpha[i] != 255;
                    }

                    image.BitsPerComponent = 8;
                    image.ColorSpace = PdfNameImpl.CreateFromName("DeviceRGB");
                    if (transparent)
                        image.SoftMaskImage = createAlphaMask(width, height, alpha, false);
                }

                // All three paths end here, so samples are always stored Flate-compressed and the
                // TIFF's own compression is not carried over.
                image.DictionaryStream.SetStream(m_document, ImageCodecs.EncodeFlate(m_document, samples), Filter.FlateDecode);
            }
        }

        /// <summary>
        /// Counts directories once to make one empty frame per page; LoadFrame fills the image of
        /// the active frame later.
        /// </summary>
        protected override void constructFrames()
        {
            using (Tiff tif = ImageCodecs.OpenTiff(m_document, m_stream, "r"))
            {
                int count = tif.NumberOfDirectories();
                for (int i = 0; i < count; i++)
                    Frames.Add(new ImageFrame());
            }
        }

        /// <summary>
        /// Only the first value of a tag is used, so a per-sample BitsPerSample list yields its
        /// first entry; an absent tag gives defaultValue.
        /// </summary>
        private static int getInt(Tiff tif, TiffTag tag, int defaultValue)
        {
            FieldValue[] value = tif.GetField(tag);
            return value != null ? value[0].ToInt() : defaultValue;
        }

        private static float getFloat(Tiff tif, TiffTag tag)
        {
            FieldValue[] value = tif.GetField(tag);
            // Convert.ToSingle takes whatever numeric type the library stores the resolution in;
            // an absent tag gives 0.
            return value != null ? Convert.ToSingle(value[0].Value) : 0;
        }
    }
}
