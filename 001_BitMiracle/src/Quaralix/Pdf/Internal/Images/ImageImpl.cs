using System;
using System.Collections.Generic;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Colors;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.Pdf.Internal.Images
{
    /// <summary>
    /// An image XObject (or an inline image turned into one) read from its dictionary: size,
    /// bits per component, colour space, masks, decode array, the compression its filters give,
    /// and its samples decoded through StreamDecoder.
    /// </summary>
    internal partial class ImageImpl
    {
        private static readonly LogWrapper Log = new LogWrapper("ImageImpl");

        private readonly IDocument m_document;
        private readonly PdfStreamImpl m_stream;
        private readonly byte[] m_inlineData;
        private ColorSpaceImpl m_colorSpace;
        private bool m_colorSpaceRead;
        private ImageImpl m_maskImage;
        private ImageImpl m_softMaskImage;
        private PdfImage m_public;
        private int m_componentCount;

        public ImageImpl(IDocument document, PdfStreamImpl stream)
            : this(document, stream, null)
        {
        }

        /// <summary>
        /// An inline image: its stream is not an object of the document, so its data (still
        /// encoded) is kept here and decoded without the document's decoder cache, which is keyed
        /// by object number.
        /// </summary>
        public ImageImpl(IDocument document, PdfStreamImpl stream, byte[] inlineData)
        {
            if (document == null)
                throw new ArgumentNullException("document");

            if (stream == null)
                throw new ArgumentNullException("stream");

            m_document = document;
            m_stream = stream;
            m_inlineData = inlineData;
        }

        public PdfStreamImpl DictionaryStream
        {
            get { return m_stream; }
        }

        public PdfImage Public
        {
            get
            {
                if (m_public == null)
                    m_public = new PdfImage(this);

                return m_public;
            }
        }

        public int Width
        {
            get { return m_stream.GetOptionalInteger(KnownNames.Width, 0, m_document); }
            set { m_stream.AddNumber(KnownNames.Width, value); }
        }

        public int Height
        {
            get { return m_stream.GetOptionalInteger(KnownNames.Height, 0, m_document); }
            set { m_stream.AddNumber(KnownNames.Height, value); }
        }

        /// <summary>
        /// True for a stencil mask (/ImageMask true).
        /// </summary>
        public bool IsMask
        {
            get
            {
                PdfBooleanImpl imageMask = m_document.GetBool(m_stream["ImageMask"]);
                return imageMask != null && imageMask.Value;
            }
        }

        /// <summary>
        /// 1 for a stencil mask; 0 when the entry is absent (a JPEG 2000 image may leave it out).
        /// </summary>
        public int BitsPerComponent
        {
            get
            {
                if (IsMask)
                    return 1;

                return m_stream.GetOptionalInteger(KnownNames.BitsPerComponent, 0, m_document);
            }
            set
            {
                m_stream.AddNumber(KnownNames.BitsPerComponent, value);
            }
        }

        /// <summary>
        /// 1 for a stencil mask, the colour space's count otherwise; 0 when the image has no
        /// colour space it can be read from. An image being built that has no colour space yet
        /// gives the count it was set to.
        /// </summary>
        public int ComponentCount
        {
            get
            {
                if (IsMask)
                    return 1;

                ColorSpaceImpl colorSpace = GetColorSpace();
                return colorSpace != null ? colorSpace.ComponentCount : m_componentCount;
            }
            set
            {
                m_componentCount = value;
            }
        }

        /// <summary>
        /// The image given by a /Mask stream (a stencil mask), or null.
        /// </summary>
        public ImageImpl MaskImage
        {
            get
            {
                if (m_maskImage == null)
                    m_maskImage = getImage("Mask");

                return m_maskImage;
            }
            set
            {
                // Only a stencil mask goes under /Mask; a mask of grey levels (an alpha channel)
                // is a soft mask.
                if (value != null && !value.IsMask)
                {
                    SoftMaskImage = value;
                    return;
                }

                m_maskImage = value;
                if (value == null)
                    m_stream.RemoveItem(KnownNames.Mask);
                else
                    m_stream.Add(KnownNames.Mask, value.DictionaryStream);
            }
        }

        /// <summary>
        /// The image given by /SMask, or null.
        /// </summary>
        public ImageImpl SoftMaskImage
        {
            get
            {
                if (m_softMaskImage == null)
                    m_softMaskImage = getImage("SMask");

                return m_softMaskImage;
            }
            set
            {
                m_softMaskImage = value;
                if (value == null)
                    m_stream.RemoveItem(KnownNames.SMask);
                else
                    m_stream.Add(KnownNames.SMask, value.DictionaryStream);
            }
        }

        /// <summary>
        /// The colour-key mask (/Mask as an array of ranges), or null.
        /// </summary>
        public PdfArrayImpl MaskColor
        {
            get
            {
                return m_document.GetArray(m_stream["Mask"]);
            }
            set
            {
                m_maskImage = null;
                if (value == null)
                    m_stream.RemoveItem(KnownNames.Mask);
                else
                    m_stream.Add(KnownNames.Mask, value);
            }
        }

        /// <summary>
        /// The decode array of the image, or the default one of its colour space (of a stencil
        /// mask: [0 1]) when it gives none or a wrong one.
        /// </summary>
        public double[] Decode
        {
            get
            {
                int count = ComponentCount;
                double[] decode = Images.DecodeArray.Parse(m_document.GetArray(m_stream["Decode"]), m_document);
                if (decode != null && decode.Length == count * 2)
                    return decode;

                if (IsMask)
                    return new double[] { 0, 1 };

                ColorSpaceImpl colorSpace = GetColorSpace();
                if (colorSpace != null)
                    return colorSpace.GetDefaultDecode(BitsPerComponent);

                return new double[0];
            }
        }

        /// <summary>
        /// The filter names of the stream, first applied first.
        /// </summary>
        public List<PdfNameImpl> GetFilters()
        {
            List<PdfNameImpl> result = new List<PdfNameImpl>();
            PdfObjectImpl filter = m_document.GetDirectObject(m_stream["Filter"]);
            PdfNameImpl name = filter as PdfNameImpl;
            if (name != null)
            {
                result.Add(name);
                return result;
            }

            PdfArrayImpl array = filter as PdfArrayImpl;
            if (array == null)
                return result;

            for (int i = 0; i < array.Count; i++)
            {
                name = m_document.GetName(array[i]);
                if (name != null)
                    result.Add(name);
            }

            return result;
        }

        /// <summary>
        /// The parameter dictionaries of the filters, by index; null where a filter has none.
        /// </summary>
        public List<PdfObjectImpl> GetDecodeParams()
        {
            List<PdfObjectImpl> result = new List<PdfObjectImpl>();
            PdfObjectImpl parms = m_document.GetDirectObject(m_stream["DecodeParms"]);
            PdfArrayImpl array = parms as PdfArrayImpl;
            if (array != null)
            {
                for (int i = 0; i < array.Count; i++)
                    result.Add(m_document.GetDictionary(array[i]));
            }
            else
            {
                result.Add(parms as PdfDictionaryImpl);
            }

            return result;
        }

        /// <summary>
        /// The parameters of the image filter (the last one of the chain), or null. Set on an
        /// image with one filter.
        /// </summary>
        public PdfDictionaryImpl DecodeParams
        {
            get
            {
                List<PdfNameImpl> filters = GetFilters();
                List<PdfObjectImpl> parms = GetDecodeParams();
                int index = Math.Max(0, filters.Count - 1);
                return index < parms.Count ? parms[index] as PdfDictionaryImpl : null;
            }
            set
            {
                if (value == null)
                    m_stream.RemoveItem(KnownNames.DecodeParms);
                else
                    m_stream.Add(KnownNames.DecodeParms, value);
            }
        }

        /// <summary>
        /// The compression of the image data as its filters tell it: the image codec when there
        /// is one (CCITT fax with K &lt; 0 being Group 4), else LZW, Flate or RunLength, else
        /// none.
        /// </summary>
        public PdfImageCompression Compression
        {
            get
            {
                List<PdfNameImpl> filters = GetFilters();
                List<PdfObjectImpl> parms = GetDecodeParams();
                for (int i = filters.Count - 1; i >= 0; i--)
                {
                    switch (KnownFilters.FromString(filters[i].Value))
                    {
                        case Filter.CCITTFaxDecode:
                            PdfDictionaryImpl faxParms = i < parms.Count ? parms[i] as PdfDictionaryImpl : null;
                            PdfNumberImpl k = faxParms != null ? m_document.GetNumber(faxParms["K"]) : null;
                            return k != null && k.IntValue < 0 ? PdfImageCompression.Group4Fax : PdfImageCompression.Group3Fax;

                        case Filter.DCTDecode:
                            return PdfImageCompression.Jpeg;

                        case Filter.JPXDecode:
                            return PdfImageCompression.Jpeg2000;

                        case Filter.JBIG2Decode:
                            return PdfImageCompression.Jbig2;
                    }
                }

                Filter[] general = { Filter.LZWDecode, Filter.FlateDecode, Filter.RunLengthDecode };
                PdfImageCompression[] compressions = { PdfImageCompression.LZW, PdfImageCompression.Flate, PdfImageCompression.RunLength };
                for (int g = 0; g < general.Length; g++)
                {
                    foreach (PdfNameImpl filter in filters)
                    {
                        if (KnownFilters.FromString(filter.Value) == general[g])
                            return compressions[g];
                    }
                }

                return PdfImageCompression.None;
            }
        }

        /// <summary>
        /// The colour space of the image, or null for a stencil mask and for an image that has
        /// none (a JPEG 2000 image may take it from its data).
        /// </summary>
        public ColorSpaceImpl GetColorSpace()
        {
            if (!m_colorSpaceRead)
            {
                m_colorSpaceRead = true;
                PdfObjectImpl colorSpace = m_stream["ColorSpace"];
                if (colorSpace != null && !IsMask)
                    m_colorSpace = m_document.ColorSpaceFactory.CreateColorSpace(colorSpace);
            }

            return m_colorSpace;
        }

        /// <summary>
        /// The image data with the general filters (LZW, Flate, RunLength, ASCII, and their
        /// predictors) undone. Filters that stay (DCT, CCITT fax, JPX, JBIG2) are returned
        /// in remainingFilters, and the data is then still encoded by them.
        /// </summary>
        public Stream GetDecodedData(out List<PdfNameImpl> remainingFilters)
        {
            List<PdfNameImpl> filters = GetFilters();
            if (m_inlineData != null)
            {
                StreamDecoder decoder = new StreamDecoder(m_document, m_document.CreateStream(m_inlineData));
                decoder.Filters = filters;
                decoder.DecodeParams = GetDecodeParams();
                decoder.Decode();
                remainingFilters = decoder.Filters;
                return decoder.Stream;
            }

            Stream data = m_stream.GetDecodedStream(m_document);
            data.Position = 0;

            // The decoder stops at the first filter it leaves on the data; the same filters
            // are found here from the names.
            remainingFilters = new List<PdfNameImpl>();
            bool stopped = false;
            foreach (PdfNameImpl filter in filters)
            {
                Filter known = KnownFilters.FromString(filter.Value);
                if (known == Filter.None || isImageCodec(known))
                    stopped = true;

                if (stopped)
                    remainingFilters.Add(filter);
            }

            return data;
        }

        /// <summary>
        /// The samples of the image: Height rows of Width × ComponentCount × BitsPerComponent
        /// bits, each row starting on a byte. DCT, CCITT fax and JPX data is decoded; throws
        /// UnsupportedImageException for the other image codecs (JBIG2).
        /// </summary>
        public byte[] GetSamples()
        {
            List<PdfNameImpl> remaining;
            Stream data = GetDecodedData(out remaining);
            byte[] samples;
            if (remaining.Count != 0)
            {
                // The image codecs (DCT, CCITT fax, JPX) are undone here, the last filter of
                // the chain.
                Filter codec = KnownFilters.FromString(remaining[0].Value);
                if (remaining.Count != 1 || !ImageCodecs.CanDecode(codec))
                    throw new UnsupportedImageException("Decoding " + remaining[0].Value + " images is not supported.");

                // JPX data gives its own size and depth, which the dictionary may leave out.
                if (codec == Filter.JPXDecode)
                    return decodeJpxRaster().Data;

                data.Position = 0;
                samples = ImageCodecs.DecodeSamples(m_document, this, data, codec);
            }
            else
            {
                samples = data.ToArray();
            }

            int rowLength = (Width * ComponentCount * BitsPerComponent + 7) / 8;
            long expected = (long)rowLength * Height;
            if (samples.Length != expected)
            {
                // Short data is padded with zeros and long data cut, as viewers show such files.
                Log.Warn(m_stream, "Image data has {0} bytes instead of {1}", samples.Length, expected);
                Array.Resize(ref samples, (int)expected);
            }

            return samples;
        }

        /// <summary>
        /// The image as 8-bit RGB, three bytes per pixel, rows from the top: the samples through
        /// the decode array and the colour space. A stencil mask gives black where it paints and
        /// white elsewhere.
        /// </summary>
        public byte[] GetRgbPixels()
        {
            int width = Width;
            int height = Height;
            int bpc = BitsPerComponent;
            int count = ComponentCount;
            ColorSpaceImpl colorSpace = GetColorSpace();
            byte[] samples;
            double[] decode;
            if (getImageCodec() == Filter.JPXDecode && !IsMask)
            {
                // JPX samples are read in the colour space they come with, without a decode
                // array.
                ImageRaster raster = decodeJpxRaster();
                width = raster.Width;
                height = raster.Height;
                bpc = 8;
                count = raster.ComponentCount;
                colorSpace = m_document.ColorSpaceFactory.CreateColorSpace(raster.ColorSpace);
                samples = raster.Data;
                decode = colorSpace.GetDefaultDecode(bpc);
            }
            else
            {
                if (bpc == 0 || count == 0 || (colorSpace == null && !IsMask))
                    throw new UnsupportedImageException("The image has no colour space or bit depth to decode with.");

                samples = GetSamples();
                decode = Decode;
            }

            int maxValue = (1 << bpc) - 1;
            int rowLength = (width * count * bpc + 7) / 8;

            byte[] result = new byte[width * height * 3];
            double[] components = new double[count];
            for (int y = 0; y < height; y++)
            {
                int bitOffset = y * rowLength * 8;
                for (int x = 0; x < width; x++)
                {
                    for (int c = 0; c < count; c++)
                    {
                        int value = ReadSample(samples, bitOffset, bpc);
                        bitOffset += bpc;
                        components[c] = decode[c * 2] + value * (decode[c * 2 + 1] - decode[c * 2]) / maxValue;
                    }

                    double[] rgb;
                    if (IsMask)
                    {
                        // A decoded 0 paints the current colour (shown black here).
                        double shade = components[0] < 0.5 ? 0 : 1;
                        rgb = new double[] { shade, shade, shade };
                    }
                    else
                    {
                        rgb = colorSpace.ToRgb(components);
                    }

                    int pixel = (y * width + x) * 3;
                    for (int c = 0; c < 3; c++)
                        result[pixel + c] = (byte)Math.Round(Math.Max(0, Math.Min(1, rgb[c])) * 255);
                }
            }

            return result;
        }

        /// <summary>
        /// The sample of the given width (1 to 16 bits) that starts at the bit offset, most
        /// significant bit first.
        /// </summary>
        public static int ReadSample(byte[] samples, int bitOffset, int bitsPerComponent)
        {
            if (bitsPerComponent == 8)
                return samples[bitOffset >> 3];

            if (bitsPerComponent == 16)
                return (samples[bitOffset >> 3] << 8) | samples[(bitOffset >> 3) + 1];

            int value = 0;
            for (int i = 0; i < bitsPerComponent; i++)
            {
                int bit = bitOffset + i;
                value = (value << 1) | ((samples[bit >> 3] >> (7 - (bit & 7))) & 1);
            }

            return value;
        }

        private ImageImpl getImage(string key)
        {
            PdfStreamImpl stream = m_document.GetStream(m_stream[key]);
            if (stream == null)
                return null;

            return new ImageImpl(m_document, stream);
        }
    }
}
