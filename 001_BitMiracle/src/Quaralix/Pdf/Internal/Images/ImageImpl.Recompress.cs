using System;
using System.Collections.Generic;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Colors;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Images
{
    /// <summary>
    /// Recompression and resizing: the image is decoded to samples, scaled when asked, and
    /// encoded again into its own stream, so every page that paints it shows the new data.
    /// </summary>
    internal partial class ImageImpl
    {
        /// <summary>
        /// Encodes the image with CCITT Group 4; an image of more than 1 bit per pixel is made
        /// bilevel first.
        /// </summary>
        public void RecompressWithGroup4Fax()
        {
            setData(GetRaster(), PdfImageCompression.Group4Fax, 0);
        }

        /// <summary>
        /// Encodes the image with JPEG 2000 at the quality (1 to 100).
        /// </summary>
        public void RecompressWithJpeg2000(int quality)
        {
            if (getImageCodec() == Filter.DCTDecode && GetFilters().Count == 1 && DecodeArray == null)
            {
                // JPEG data goes straight from the JPEG decompressor to the JPEG 2000 image.
                List<PdfNameImpl> remaining;
                Stream data = GetDecodedData(out remaining);
                data.Position = 0;
                int width = Width;
                int height = Height;
                setEncoded(ImageCodecs.EncodeJpeg2000(m_document, data, quality), Filter.JPXDecode, null, width, height, 8);
                return;
            }

            setData(GetRaster(), PdfImageCompression.Jpeg2000, quality);
        }

        /// <summary>
        /// Scales the image to the new size and encodes it with the compression (Group4Fax,
        /// Jpeg, Jpeg2000 or Flate); quality is that of Jpeg and Jpeg2000 (1 to 100).
        /// </summary>
        public void ResizeTo(int width, int height, PdfImageCompression compression, int quality)
        {
            if (width <= 0)
                throw new ArgumentOutOfRangeException("width");

            if (height <= 0)
                throw new ArgumentOutOfRangeException("height");

            ImageRaster raster = GetRaster();
            if (raster.Width != width || raster.Height != height)
                raster = raster.Resize(width, height);

            setData(raster, compression, quality);
        }

        /// <summary>
        /// The decoded samples of the image: 1-bit samples (not paletted) stay 1-bit; samples of
        /// 8 bits in a space of 1, 3 or 4 components (not paletted) stay in their space;
        /// anything else becomes 8-bit RGB.
        /// </summary>
        public ImageRaster GetRaster()
        {
            Filter codec = getImageCodec();
            int bpc = BitsPerComponent;
            int count = ComponentCount;
            ColorSpaceImpl colorSpace = GetColorSpace();
            ImageRaster raster;
            if (codec == Filter.JPXDecode)
            {
                raster = decodeJpxRaster();
            }
            else if (IsMask || (bpc == 1 && count == 1 && !(colorSpace is IndexedColorSpaceImpl)))
            {
                raster = new ImageRaster(Width, Height, 1, 1, GetSamples());
            }
            else if (bpc == 8 && (count == 1 || count == 3 || count == 4) && !(colorSpace is IndexedColorSpaceImpl))
            {
                raster = new ImageRaster(Width, Height, count, 8, GetSamples());
            }
            else
            {
                raster = new ImageRaster(Width, Height, 3, 8, GetRgbPixels());
                raster.ColorSpace = PdfNameImpl.CreateFromName("DeviceRGB");
                return raster;
            }

            if (!IsMask && raster.ColorSpace == null)
                raster.ColorSpace = ColorSpace;

            // JPX data is read without a decode array.
            if (codec != Filter.JPXDecode)
                raster.Decode = DecodeArray;

            return raster;
        }

        private void setData(ImageRaster raster, PdfImageCompression compression, int quality)
        {
            bool mask = IsMask;
            Stream encoded;
            Filter filter;
            PdfDictionaryImpl parms = null;
            switch (compression)
            {
                case PdfImageCompression.Group4Fax:
                    if (raster.BitsPerComponent != 1)
                        raster = ImageCodecs.ToBilevel(m_document, raster);

                    encoded = ImageCodecs.EncodeGroup4(m_document, raster);
                    filter = Filter.CCITTFaxDecode;
                    parms = new PdfDictionaryImpl();
                    parms.AddNumber(KnownNames.K, -1);
                    parms.AddNumber(KnownNames.Columns, raster.Width);
                    parms.AddNumber(KnownNames.Rows, raster.Height);
                    parms.Add(KnownNames.BlackIs1, PdfBooleanImpl.True);
                    break;

                case PdfImageCompression.Jpeg:
                    checkNotMask(mask, compression);
                    raster = raster.To8Bit();
                    encoded = ImageCodecs.EncodeJpeg(m_document, raster, quality);
                    filter = Filter.DCTDecode;
                    break;

                case PdfImageCompression.Jpeg2000:
                    // A JPEG 2000 image is read without its decode array, so the array is
                    // applied to the samples.
                    checkNotMask(mask, compression);
                    raster = raster.To8Bit().WithDecodeApplied();
                    encoded = ImageCodecs.EncodeJpeg2000(m_document, raster, quality);
                    filter = Filter.JPXDecode;
                    break;

                case PdfImageCompression.Flate:
                    encoded = ImageCodecs.EncodeFlate(m_document, raster.Data);
                    filter = Filter.FlateDecode;
                    break;

                default:
                    throw new ArgumentException("Images can not be encoded with " + compression + ".", "compression");
            }

            setEncoded(encoded, filter, parms, raster.Width, raster.Height, raster.BitsPerComponent);
            if (!mask)
            {
                m_stream.RemoveItem(KnownNames.ImageMask);
                ColorSpace = raster.ColorSpace;
            }

            DecodeArray = raster.Decode;
        }

        /// <summary>
        /// Gives the stream the new data, its filter and parameters, and the new size.
        /// </summary>
        private void setEncoded(Stream encoded, Filter filter, PdfDictionaryImpl parms, int width, int height, int bitsPerComponent)
        {
            encoded.Position = 0;
            m_stream.SetStream(m_document, encoded, filter);
            m_stream.RemoveItem(KnownNames.DecodeParms);
            if (parms != null)
                m_stream.Add(KnownNames.DecodeParms, parms);

            // Encoded images are written as they are, not compressed again on save.
            m_stream.SetDoNotChangeCompressionUponWrite(true);
            m_stream.AddNumber(KnownNames.Width, width);
            m_stream.AddNumber(KnownNames.Height, height);
            m_stream.AddNumber(KnownNames.BitsPerComponent, bitsPerComponent);
        }

        /// <summary>
        /// The decoded JPX data; the colour space of the dictionary when it gives one that fits,
        /// else the one of the data.
        /// </summary>
        private ImageRaster decodeJpxRaster()
        {
            List<PdfNameImpl> remaining;
            Stream data = GetDecodedData(out remaining);
            data.Position = 0;
            ImageRaster raster = ImageCodecs.DecodeJpx(m_document, data);
            ColorSpaceImpl colorSpace = GetColorSpace();
            if (colorSpace != null && colorSpace.ComponentCount == raster.ComponentCount)
                raster.ColorSpace = ColorSpace;

            return raster;
        }

        private static void checkNotMask(bool mask, PdfImageCompression compression)
        {
            if (mask)
                throw new ArgumentException("A stencil mask can not be encoded with " + compression + ".", "compression");
        }

        /// <summary>
        /// The image codec among the filters (DCT, CCITT fax, JPX, JBIG2), or Filter.None.
        /// </summary>
        private Filter getImageCodec()
        {
            foreach (PdfNameImpl name in GetFilters())
            {
                Filter filter = KnownFilters.FromString(name.Value);
                if (isImageCodec(filter))
                    return filter;
            }

            return Filter.None;
        }

        private static bool isImageCodec(Filter filter)
        {
            return filter == Filter.DCTDecode || filter == Filter.CCITTFaxDecode || filter == Filter.JPXDecode || filter == Filter.JBIG2Decode;
        }
    }
}
