/*
 * Reads a single-frame PNG from the inherited stream and turns it into a PDF image on the active
 * frame. LoadFrame checks the signature and then walks the chunks. That walk fills the header,
 * palette, color-management and transparency fields, and concatenates all IDAT payloads into one
 * compressed buffer. When the image is non-interlaced, at most 8 bits deep and needs no mask, the
 * compressed data is stored as is with FlateDecode and PNG predictor parameters. Otherwise it is
 * inflated and unfiltered by the nested PngDecoder, which writes pixels into a decoded buffer and,
 * through the owner, into an 8-bit soft mask or 1-bit stencil mask. Later steps read fields set by
 * earlier ones, so the call order in LoadFrame must stay as it is.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using BitMiracle.Quaralix.Pdf.Internal.Codecs;
using BitMiracle.Quaralix.Pdf.Internal.Colors;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.Pdf.Internal.Images
{
    /// <summary>
    /// Loads exactly one frame per file; all parsing happens in LoadFrame, and constructFrames is
    /// left empty.
    /// </summary>
    internal class PngImage : ImageFramesImpl
    {
        /// <summary>
        /// The eight-byte signature is checked as two four-byte halves, because readFileHeader
        /// reads four bytes at a time and ProbeFileMarker is given only a four-byte prefix.
        /// </summary>
        private static readonly byte[] FirstFileMarkerPart = { 137, 80, 78, 71 };
        private static readonly byte[] SecondFileMarkerPart = { 13, 10, 26, 10 };

        /// <summary>
        /// Critical chunk names, compared against the Latin-1 decoded chunk type in readChunks.
        /// </summary>
        private const string Header = "IHDR";
        private const string Palette = "PLTE";
        private const string ImageData = "IDAT";
        private const string End = "IEND";

        // ancillary chunks
        private const string Chromaticities = "cHRM";
        private const string Gamma = "gAMA";
        private const string Profile = "iCCP";
        private const string Physical = "pHYs";
        private const string UsesRGB = "sRGB";
        private const string Transparency = "tRNS";

        /// <summary>
        /// Tolerance used to compare m_gamma with 1 and chromaticity values with zero.
        /// </summary>
        private const float Eps = 0.0001f;

        /// <summary>
        /// Holds the raw IHDR color type byte. Later code tests its bits: bit 2 is set for Rgb,
        /// Indexed and RgbAndAlpha, and bit 4 for both alpha types.
        /// </summary>
        private ColorType m_colorType;
        private InterlacingScheme m_interlaceMethod;

        /// <summary>
        /// PLTE bytes, kept only for indexed images; three bytes per entry.
        /// </summary>
        private byte[] m_palette;
        /// <summary>
        /// tRNS alpha values, one per palette entry, for indexed images only; entries past its end
        /// count as opaque.
        /// </summary>
        private byte[] m_transparencyPalette;

        /// <summary>
        /// Number of samples per pixel in the decoded rows, alpha included. It is set in
        /// decodeDataIfNeeded and used to step through unpacked rows.
        /// </summary>
        private int m_inputChannelCount;

        /// <summary>
        /// Transparent key color for 16-bit images; -1 means no key. Grayscale keys use only
        /// m_transparentRed.
        /// </summary>
        private int m_transparentRed = -1;
        private int m_transparentGreen = -1;
        private int m_transparentBlue = -1;

        /// <summary>
        /// These two flags are never both true. The first selects an 8-bit soft mask built from
        /// alpha values; the second selects a 1-bit stencil mask built from key or index matches.
        /// </summary>
        private bool m_haveSemiTransparentColors;
        private bool m_needsMaskImage;

        /// <summary>
        /// Non-null only when the pixel data was decoded here; setMaskAndStoreBytes uses that to
        /// choose between raw and Flate-compressed storage.
        /// </summary>
        private byte[] m_imageBytes;
        /// <summary>
        /// Sized by prepareMaskBytes before decoding, then filled row by row from PngDecoder
        /// through setMaskBytes.
        /// </summary>
        private byte[] m_maskImageBytes;

        // chromaticities
        private bool m_chromaticitiesFound;
        /// <summary>
        /// Chromaticities as real numbers (file value / 100000). m_chromaticitiesFound tells
        /// whether they are usable for a CalRGB matrix.
        /// </summary>
        private float m_redX;
        private float m_redY;
        private float m_greenX;
        private float m_greenY;
        private float m_blueX;
        private float m_blueY;
        private float m_whitePointX;
        private float m_whitePointY;

        /// <summary>
        /// A value of 1 means no gamma and yields device color spaces. gAMA stores 100000/value
        /// here, and sRGB forces 2.2.
        /// </summary>
        private float m_gamma = 1;

        public PngImage(IDocument doc)
            : base(doc)
        {
        }

        /// <summary>
        /// Member values equal the PNG color type byte, so the cast in readHeaderChunk needs no
        /// mapping and bit tests work.
        /// </summary>
        private enum ColorType
        {
            Grayscale = 0,
            Rgb = 2,
            Indexed = 3,
            GrayscaleAndAlpha = 4,
            RgbAndAlpha = 6
        }

        /// <summary>
        /// Values equal the IHDR interlace method byte.
        /// </summary>
        private enum InterlacingScheme
        {
            NoInterlace = 0,
            Adam7 = 1
        }

        /// <summary>
        /// Compares only the first four bytes of marker with the first signature half, so callers
        /// can detect the format from a short prefix.
        /// </summary>
        public static bool ProbeFileMarker(byte[] marker)
        {
            return Utils.ArePartiallyEqual(marker, FirstFileMarkerPart, FirstFileMarkerPart.Length);
        }

        /// <summary>
        /// Order matters. Chunks must be read before the palette is attached, and transparency
        /// flags must be set before decodeDataIfNeeded asks whether decoding is required. Only
        /// index 0 is accepted.
        /// </summary>
        public override void LoadFrame(int index)
        {
            if (index != 0)
                throw new ArgumentOutOfRangeException("index");

            // PNG stores all multi-byte integers big-endian, so ReadInt and ReadShort must use
            // that order.
            BinaryStream data = new BinaryStream(m_stream, BinaryStream.EndianMode.BigEndian);
            readFileHeader(data);

            // Collects every IDAT payload in file order, because the compressed stream may be
            // split across many chunks.
            BytesWrapper packedData = new BytesWrapper();
            readChunks(data, packedData);
            // Runs after all chunks so an iCCP color space, gamma and chromaticities are known
            // when the base of the Indexed space is chosen.
            attachPalette();

            // Must run before decodeDataIfNeeded, since needDecodeImageBytes depends on
            // m_haveSemiTransparentColors and m_needsMaskImage.
            processTransparencyPalette();
            decodeDataIfNeeded(packedData);

            // FlateDecode used during reading always. Pack the data and save it as is.
            setMaskAndStoreBytes(packedData);

            // prevent image from being decoded
            ActiveFrame.Image.DecodeArray = ActiveFrame.Image.GetDefaultDecodeArray();
            ActiveFrame.Image.AddDefaultColorSpaceIfNeeded();
        }

        /// <summary>
        /// Empty on purpose, since LoadFrame fills the active frame directly from the stream.
        /// </summary>
        protected override void constructFrames()
        {
        }

        /// <summary>
        /// Throws InvalidOperationException with no message if either four-byte half of the
        /// signature differs.
        /// </summary>
        private static void readFileHeader(BinaryStream data)
        {
            byte[] header = new byte[4];
            data.Read(header, 0, header.Length);
            if (!ProbeFileMarker(header))
                throw new InvalidOperationException();

            data.Read(header, 0, header.Length);
            if (!Utils.ArePartiallyEqual(header, SecondFileMarkerPart, SecondFileMarkerPart.Length))
                throw new InvalidOperationException();
        }

        /// <summary>
        /// Latin-1 maps each byte to one char, so the result always has four characters and
        /// compares directly with the chunk constants.
        /// </summary>
        private static string readChunkName(BinaryStream data)
        {
            byte[] b = new byte[4];
            data.Read(b, 0, b.Length);
            return StringUtils.Latin1Encoding.GetString(b);
        }

        /// <summary>
        /// Accepts a name only when all four characters are letters; any other byte marks the data
        /// as invalid.
        /// </summary>
        private static bool chunkNameIsValid(string name)
        {
            if (name.Length != 4)
                return false;

            foreach (char c in name)
            {
                if (!char.IsLetter(c))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the whole chunk payload into memory and appends it to packedData, so the combined
        /// compressed stream stays contiguous.
        /// </summary>
        private static void readImageDataChunk(BinaryStream data, int chunkLength, VirtualStream packedData)
        {
            byte[] b = new byte[chunkLength];
            data.Read(b, 0, b.Length);
            packedData.Write(b, 0, b.Length);
        }

        /// <summary>
        /// Guards size products computed in long. For example, width 100000 × 3 × height 100000 =
        /// 3e10 exceeds int.MaxValue and throws instead of wrapping.
        /// </summary>
        private static int toLength(long size)
        {
            if (size < 0 || size > int.MaxValue)
                throw new PdfException("PNG image data is invalid.");

            return (int)size;
        }

        /// <summary>
        /// Used when sizing the decoded buffer, because decoding reduces 16-bit samples to 8 bits.
        /// </summary>
        private static int fixBitsPerComponent(int bitsPerComponent)
        {
            //Here bitsPerComponent is read from PNG.
            //Even if image has 16-bit depth we decrease it to 8-bit to improve loading and rendering performance.
            if (bitsPerComponent == 16)
                return 8;

            return bitsPerComponent;
        }

        /// <summary>
        /// Each chunk is a 4-byte length, a 4-byte name, the payload and a 4-byte checksum. The
        /// checksum is skipped, not verified. The loop ends at IEND without skipping its checksum.
        /// </summary>
        private void readChunks(BinaryStream data, VirtualStream packedData)
        {
            bool loadFinished = false;
            while (!loadFinished)
            {
                int chunkLength;
                // ReadInt reads a signed value, so lengths above int.MaxValue arrive negative and
                // are rejected below.
                data.ReadInt(out chunkLength);

                if (chunkLength < 0)
                    throw new PdfException("PNG image data is invalid.");

                string chunkName = readChunkName(data);
                if (!chunkNameIsValid(chunkName))
                    throw new PdfException("PNG image data is invalid.");

                switch (chunkName)
                {
                    // The fixed-size readers consume the standard payload sizes (IHDR 13, cHRM 32,
                    // gAMA 4, pHYs 9, sRGB 1 bytes), so the stream lands on the checksum before
                    // the skip.
                    case Header:
                        readHeaderChunk(data);
                        break;

                    case Palette:
                        readPaletteChunk(data, chunkLength);
                        break;

                    case ImageData:
                        readImageDataChunk(data, chunkLength, packedData);
                        break;

                    case End:
                        loadFinished = true;
                        break;

                    case Chromaticities:
                        readChromaticitiesChunk(data);
                        break;

                    case Gamma:
                        readGammaChunk(data);
                        break;

                    case Profile:
                        readProfileChunk(data, chunkLength);
                        break;

                    case Physical:
                        readPhysicalChunk(data);
                        break;

                    case UsesRGB:
                        readUsessRGBChunk(data);
                        break;

                    case Transparency:
                        readTransparencyChunk(data, chunkLength);
                        break;

                    default:
                        // Unknown and unhandled chunks are skipped by their declared length.
                        data.Position += chunkLength;
                        break;
                }

                if (!loadFinished)
                    data.Position += 4; // skip chunk checksum
            }
        }

        /// <summary>
        /// Width and height must be positive. The bit depth is stored as read; a 16-bit depth is
        /// reduced later in setMaskAndStoreBytes. Compression and filter bytes are read only to
        /// advance the stream.
        /// </summary>
        private void readHeaderChunk(BinaryStream data)
        {
            int value;
            data.ReadInt(out value);
            if (value <= 0)
                throw new PdfException("PNG image data is invalid.");

            ActiveFrame.Image.Width = value;

            data.ReadInt(out value);
            if (value <= 0)
                throw new PdfException("PNG image data is invalid.");

            ActiveFrame.Image.Height = value;

            ActiveFrame.Image.BitsPerComponent = data.ReadByte();
            m_colorType = (ColorType)data.ReadByte();

            // compression method
            data.ReadByte();

            // filter method
            data.ReadByte();

            m_interlaceMethod = (InterlacingScheme)data.ReadByte();
        }

        /// <summary>
        /// Readers that depend on m_colorType, such as this one and the tRNS reader, rely on IHDR
        /// appearing first; otherwise the type is still its default of Grayscale.
        /// </summary>
        private void readPaletteChunk(BinaryStream data, int chunkLength)
        {
            // a palette holds at most 256 RGB entries
            if (chunkLength > 256 * 3)
                throw new PdfException("PNG image data is invalid.");

            // The palette is always read so the stream stays aligned, even when it is then dropped
            // for non-indexed images.
            byte[] palette = new byte[chunkLength];
            data.Read(palette, 0, palette.Length);
            if (m_colorType == ColorType.Indexed)
            {
                // color images can have palette but it is ignored in such cases.
                m_palette = palette;
            }
        }

        /// <summary>
        /// Eight values in white, red, green, blue order, each x then y, stored times 100000; for
        /// example 31270 becomes 0.3127. The set counts as found only when no value is within Eps
        /// of zero.
        /// </summary>
        private void readChromaticitiesChunk(BinaryStream data)
        {
            int value;
            data.ReadInt(out value);
            m_whitePointX = value / 100000f;

            data.ReadInt(out value);
            m_whitePointY = value / 100000f;

            data.ReadInt(out value);
            m_redX = value / 100000f;

            data.ReadInt(out value);
            m_redY = value / 100000f;

            data.ReadInt(out value);
            m_greenX = value / 100000f;

            data.ReadInt(out value);
            m_greenY = value / 100000f;

            data.ReadInt(out value);
            m_blueX = value / 100000f;

            data.ReadInt(out value);
            m_blueY = value / 100000f;

            m_chromaticitiesFound =
                Math.Abs(m_whitePointX) >= Eps && Math.Abs(m_whitePointY) >= Eps &&
                Math.Abs(m_redX) >= Eps && Math.Abs(m_redY) >= Eps &&
                Math.Abs(m_greenX) >= Eps && Math.Abs(m_greenY) >= Eps &&
                Math.Abs(m_blueX) >= Eps && Math.Abs(m_blueY) >= Eps;
        }

        /// <summary>
        /// gAMA stores the encoding gamma times 100000. For example 45455 gives m_gamma = 100000 /
        /// 45455 ≈ 2.2. Zero is ignored. Default primaries are filled in only when none are set
        /// yet, and a later cHRM overwrites them.
        /// </summary>
        private void readGammaChunk(BinaryStream data)
        {
            int value;
            data.ReadInt(out value);
            if (value != 0)
            {
                m_gamma = 100000.0f / value;
                if (!m_chromaticitiesFound)
                    setDefaultChromaticities();
            }
        }

        /// <summary>
        /// The sRGB primaries and D65 white point, used when a gamma is known but no chromaticities
        /// are.
        /// </summary>
        private void setDefaultChromaticities()
        {
            m_whitePointX = 0.3127f;
            m_whitePointY = 0.329f;
            m_redX = 0.64f;
            m_redY = 0.33f;
            m_greenX = 0.3f;
            m_greenY = 0.6f;
            m_blueX = 0.15f;
            m_blueY = 0.06f;
            m_chromaticitiesFound = true;
        }

        /// <summary>
        /// iCCP holds a null-terminated name of up to 80 bytes, one compression byte and the
        /// zlib-compressed profile. size tracks the remaining bytes; for example, length 1000 with
        /// a 4-byte name including its null leaves 995 profile bytes. The resulting color space is
        /// set on the image and later preferred by getColorSpaceObject.
        /// </summary>
        private void readProfileChunk(BinaryStream data, int chunkLength)
        {
            byte[] temp = new byte[1];
            int size = chunkLength;

            // Skip over the null-terminated profile name (1-79 bytes).
            for (int i = 0; i < 80; i++)
            {
                data.Read(temp, 0, temp.Length);
                size--;
                if (temp[0] == 0)
                    break;
            }

            // Skip over the compression method. ICC profiles
            // always use deflate (zlib) compression.
            data.ReadByte();
            size--;

            if (size < 0)
                throw new PdfException("PNG image data is invalid.");

            // Store the compressed profile.
            byte[] profile = new byte[size];
            data.Read(profile, 0, profile.Length);

            // Uncompress the profile.
            VirtualStream decodedProfile = FlateCodec.Decode(profile);

            ColorProfileImpl colorProfile = new ColorProfileImpl(m_document, decodedProfile);
            ActiveFrame.Image.ColorSpace = colorProfile.GetColorSpaceObject();
        }

        /// <summary>
        /// Only unit 1 (meters) updates DPI. Pixels per meter × 0.0254 gives dots per inch, so 2835
        /// becomes 72.0. Unit 0 leaves DPI unchanged.
        /// </summary>
        private void readPhysicalChunk(BinaryStream data)
        {
            int value;
            data.ReadInt(out value);
            int xPixelsPerUnit = value;
            data.ReadInt(out value);
            int yPixelsPerUnit = value;
            int unit = data.ReadByte();
            if (unit == 1)
            {
                ActiveFrame.Image.DpiX = xPixelsPerUnit * 0.0254f;
                ActiveFrame.Image.DpiY = yPixelsPerUnit * 0.0254f;
            }
        }

        /// <summary>
        /// A rendering intent byte of 0 to 3 is written as the /Intent name taken from the matching
        /// RenderingIntent member. Gamma 2.2 and sRGB primaries then replace any earlier gAMA or
        /// cHRM values.
        /// </summary>
        private void readUsessRGBChunk(BinaryStream data)
        {
            int renderingIntent = data.ReadByte();
            RenderingIntent ri = (RenderingIntent)renderingIntent;
            bool validIndent = renderingIntent >= 0 && renderingIntent <= 3;
            if (validIndent)
                ActiveFrame.Image.DictionaryStream.AddName("Intent", ri.ToString());

            m_gamma = 2.2f;
            setDefaultChromaticities();
        }

        /// <summary>
        /// Dispatches on color type. Alpha color types read nothing here, so their whole payload is
        /// skipped through remainderLength, as are bytes a reader does not use.
        /// </summary>
        private void readTransparencyChunk(BinaryStream data, int chunkLength)
        {
            int remainderLength = chunkLength;
            switch (m_colorType)
            {
                case ColorType.Grayscale:
                    readColorType0TransparencyChunk(data, ref remainderLength);
                    break;
                case ColorType.Rgb:
                    readColorType2TransparencyChunk(data, ref remainderLength);
                    break;
                case ColorType.Indexed:
                    readColorType3TransparencyChunk(data, ref remainderLength);
                    break;
            }

            // skip unexpected left bytes
            data.Position += remainderLength;
        }

        /// <summary>
        /// A 2-byte gray key. For 16-bit images it is kept for the stencil mask, because a /Mask
        /// color array would have to hold values above 8-bit range once the data is reduced.
        /// Otherwise it becomes the range [g g].
        /// </summary>
        private void readColorType0TransparencyChunk(BinaryStream data, ref int remainderLength)
        {
            if (remainderLength >= 2)
            {
                short value;
                data.ReadShort(out value);
                // Masking with 0xFFFF turns the signed short into 0..65535, so 0xFFFF reads as
                // 65535 rather than -1.
                int graylevel = value & 0xFFFF;
                remainderLength -= 2;

                if (ActiveFrame.Image.BitsPerComponent == 16)
                {
                    m_transparentRed = graylevel;
                }
                else
                {
                    PdfArrayImpl maskColor = new PdfArrayImpl();
                    maskColor.AddNumber(graylevel);
                    maskColor.AddNumber(graylevel);
                    ActiveFrame.Image.MaskColor = maskColor;
                }
            }
        }

        /// <summary>
        /// Three 2-byte samples. The /Mask array holds a min and max pair per component, [r r g g b
        /// b], so exactly one color is transparent.
        /// </summary>
        private void readColorType2TransparencyChunk(BinaryStream data, ref int remainderLength)
        {
            if (remainderLength >= 6)
            {
                short value;
                data.ReadShort(out value);
                int transparentRed = value & 0xFFFF;
                data.ReadShort(out value);
                int transparentGreen = value & 0xFFFF;
                data.ReadShort(out value);
                int transparentBlue = value & 0xFFFF;
                remainderLength -= 6;

                if (ActiveFrame.Image.BitsPerComponent == 16)
                {
                    m_transparentRed = transparentRed;
                    m_transparentGreen = transparentGreen;
                    m_transparentBlue = transparentBlue;
                }
                else
                {
                    PdfArrayImpl maskColor = new PdfArrayImpl();
                    maskColor.AddNumber(transparentRed);
                    maskColor.AddNumber(transparentRed);

                    maskColor.AddNumber(transparentGreen);
                    maskColor.AddNumber(transparentGreen);

                    maskColor.AddNumber(transparentBlue);
                    maskColor.AddNumber(transparentBlue);

                    ActiveFrame.Image.MaskColor = maskColor;
                }
            }
        }

        /// <summary>
        /// Consumes all remaining bytes as per-entry alpha and zeroes remainderLength, so nothing
        /// is skipped afterwards.
        /// </summary>
        private void readColorType3TransparencyChunk(BinaryStream data, ref int remainderLength)
        {
            if (remainderLength > 0)
            {
                m_transparencyPalette = new byte[remainderLength];
                data.Read(m_transparencyPalette, 0, m_transparencyPalette.Length);
                remainderLength = 0;
            }
        }

        /// <summary>
        /// Builds [/Indexed base hival lookup], where hival is the entry count minus one; 768
        /// palette bytes give 255 and 12 bytes give 3. An indexed image without PLTE is invalid.
        /// </summary>
        private void attachPalette()
        {
            if (m_colorType == ColorType.Indexed)
            {
                if (m_palette == null)
                    throw new PdfException("PNG image data is invalid.");

                PdfArrayImpl colorSpace = new PdfArrayImpl();
                colorSpace.AddName("Indexed");
                // Indexed has bit 2 set, so the base resolves to DeviceRGB or CalRGB unless an
                // iCCP space was already set.
                colorSpace.Add(getColorSpaceObject());
                colorSpace.AddNumber(m_palette.Length / 3 - 1);
                colorSpace.AddString(paletteToString(m_palette));
                ActiveFrame.Image.ColorSpace = colorSpace;
            }
        }

        /// <summary>
        /// Prefers an already set color space. With gamma 1 and no chromaticities it returns a
        /// device space; otherwise it returns a calibrated one. For example, a gray image with gAMA
        /// 45455 gets CalGray with Gamma 2.2.
        /// </summary>
        private PdfObjectImpl getColorSpaceObject()
        {
            PdfObjectImpl result = ActiveFrame.Image.ColorSpace;
            if (result != null)
                return result;

            bool noGamma = Math.Abs(m_gamma - 1) < Eps;
            if (noGamma && !m_chromaticitiesFound)
            {
                // A clear bit 2 means Grayscale or GrayscaleAndAlpha.
                if ((m_colorType & ColorType.Rgb) == 0)
                    return PdfNameImpl.CreateFromName("DeviceGray");

                return PdfNameImpl.CreateFromName("DeviceRGB");
            }

            if ((m_colorType & ColorType.Rgb) == 0)
                return getCalGrayColorSpaceArray();

            return getCalRGBColorSpaceArray();
        }

        /// <summary>
        /// Gray images ignore chromaticities. Only a gamma other than 1 yields CalGray, with a [1 1
        /// 1] white point.
        /// </summary>
        private PdfObjectImpl getCalGrayColorSpaceArray()
        {
            PdfArrayImpl calGrayColorSpaceArray = new PdfArrayImpl();
            PdfDictionaryImpl gParams = new PdfDictionaryImpl();

            bool noGamma = Math.Abs(m_gamma - 1) < Eps;
            if (noGamma)
                return PdfNameImpl.CreateFromName("DeviceGray");

            PdfArrayImpl whitePoint = new PdfArrayImpl();
            whitePoint.AddNumber(1);
            whitePoint.AddNumber(1);
            whitePoint.AddNumber(1);

            gParams.AddReal("Gamma", m_gamma);
            gParams.Add("WhitePoint", whitePoint);

            calGrayColorSpaceArray.AddName("CalGray");
            calGrayColorSpaceArray.Add(gParams);
            return calGrayColorSpaceArray;
        }

        /// <summary>
        /// The Gamma entry is added only when the gamma is not 1, and the Matrix entry only when
        /// chromaticities are found. Without chromaticities the white point is [1 1 1].
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1306:FieldNamesMustBeginWithLowerCaseLetter")]
        private PdfObjectImpl getCalRGBColorSpaceArray()
        {
            PdfArrayImpl calRGBColorSpaceArray = new PdfArrayImpl();
            PdfDictionaryImpl gParams = new PdfDictionaryImpl();

            bool noGamma = Math.Abs(m_gamma - 1) < Eps;

            if (!noGamma)
            {
                PdfArrayImpl gammaArray = new PdfArrayImpl();
                gammaArray.AddReal(m_gamma);
                gammaArray.AddReal(m_gamma);
                gammaArray.AddReal(m_gamma);
                gParams.Add("Gamma", gammaArray);
            }

            PdfArrayImpl whitePoint = new PdfArrayImpl();

            if (m_chromaticitiesFound)
            {
                // inspired by ImageObject::Transform, PSImageOp code from ImageMagick
                float zBlue = m_whitePointY * ((m_greenX - m_blueX) * m_redY - (m_redX - m_blueX) * m_greenY + (m_redX - m_greenX) * m_blueY);
                float aRed = m_redY * ((m_greenX - m_blueX) * m_whitePointY - (m_whitePointX - m_blueX) * m_greenY + (m_whitePointX - m_greenX) * m_blueY) / zBlue;

                float rX = aRed * m_redX / m_redY;
                float rZ = aRed * ((1f - m_redX) / m_redY - 1f);

                float aGreen = -m_greenY * ((m_redX - m_blueX) * m_whitePointY - (m_whitePointX - m_blueX) * m_redY + (m_whitePointX - m_redX) * m_blueY) / zBlue;
                float gX = aGreen * m_greenX / m_greenY;
                float gZ = aGreen * ((1f - m_greenX) / m_greenY - 1f);

                float aBlue = m_blueY * ((m_redX - m_greenX) * m_whitePointY - (m_whitePointX - m_greenX) * m_redY + (m_whitePointX - m_redX) * m_greenY) / zBlue;
                float bX = aBlue * m_blueX / m_blueY;
                float bZ = aBlue * ((1f - m_blueX) / m_blueY - 1f);

                // The white point is the sum of the three primary columns, because full red, green
                // and blue together must give white.
                float whiteX = rX + gX + bX;
                float whiteZ = rZ + gZ + bZ;

                whitePoint.AddReal(whiteX);
                whitePoint.AddReal(1); // all values are relative to the white point
                whitePoint.AddReal(whiteZ);

                // Matrix lists the X, Y, Z column of each primary in red, green, blue order.
                PdfArrayImpl matrix = new PdfArrayImpl();
                matrix.AddReal(rX);
                matrix.AddReal(aRed);
                matrix.AddReal(rZ);

                matrix.AddReal(gX);
                matrix.AddReal(aGreen);
                matrix.AddReal(gZ);

                matrix.AddReal(bX);
                matrix.AddReal(aBlue);
                matrix.AddReal(bZ);

                gParams.Add("Matrix", matrix);
            }
            else
            {
                whitePoint.AddNumber(1);
                whitePoint.AddNumber(1);
                whitePoint.AddNumber(1);
            }

            gParams.Add("WhitePoint", whitePoint);

            calRGBColorSpaceArray.AddName("CalRGB");
            calRGBColorSpaceArray.Add(gParams);
            return calRGBColorSpaceArray;
        }

        /// <summary>
        /// Classifies tRNS alpha for indexed images. For example, [255, 0, 255] gives one
        /// transparent entry at index 1 and a /Mask [1 1] range; [0, 0] gives a stencil mask; [0,
        /// 128] gives a soft mask.
        /// </summary>
        private void processTransparencyPalette()
        {
            int transparentEntriesCount = 0;      // number of transparent entries
            // Used only when exactly one entry is zero, in which case it is that entry's index.
            int singleTransparentEntryIndex = 0;  // first transparent entry index
            m_haveSemiTransparentColors = false;
            if (m_transparencyPalette != null)
            {
                for (int i = 0; i < m_transparencyPalette.Length; ++i)
                {
                    int palleteItem = m_transparencyPalette[i] & 0xff;
                    if (palleteItem == 0)
                    {
                        transparentEntriesCount += 1;
                        singleTransparentEntryIndex = i;
                    }

                    // Stops at the first partial alpha, because one such entry already forces a
                    // soft mask.
                    if (palleteItem != 0 && palleteItem != 255)
                    {
                        m_haveSemiTransparentColors = true;
                        break;
                    }
                }
            }

            // Bit 4 covers both alpha color types, whose alpha channel always goes into a soft
            // mask.
            if ((m_colorType & ColorType.GrayscaleAndAlpha) != 0)
                m_haveSemiTransparentColors = true;

            // m_transparentRed is non-negative only for 16-bit gray or RGB keys, since 8-bit keys
            // were already turned into a /Mask color array.
            m_needsMaskImage =
                !m_haveSemiTransparentColors &&
                (transparentEntriesCount > 1 || m_transparentRed >= 0);

            // no mask image but there is single transparent color
            if (!m_haveSemiTransparentColors && !m_needsMaskImage && transparentEntriesCount == 1)
            {
                PdfArrayImpl array = new PdfArrayImpl();
                array.AddNumber(singleTransparentEntryIndex);
                array.AddNumber(singleTransparentEntryIndex);
                ActiveFrame.Image.MaskColor = array;
            }
        }

        /// <summary>
        /// m_inputChannelCount is set even when no decoding follows; the mask buffer must exist
        /// before decoding because PngDecoder writes into it row by row.
        /// </summary>
        private void decodeDataIfNeeded(VirtualStream packedData)
        {
            m_inputChannelCount = getComponentCount();
            if (needDecodeImageBytes())
            {
                prepareMaskBytes();

                int bytesPerPixel = getBytesPerPixel();
                int imageLength = getImageLength();

                decodeImageBytes(packedData, bytesPerPixel, imageLength);
            }
        }

        /// <summary>
        /// Decoding is needed whenever the stored compressed data could not be used directly:
        /// interlaced rows, 16-bit samples to reduce, or a mask to build.
        /// </summary>
        private bool needDecodeImageBytes()
        {
            return m_interlaceMethod == InterlacingScheme.Adam7
                || ActiveFrame.Image.BitsPerComponent == 16
                || m_haveSemiTransparentColors
                || m_needsMaskImage;
        }

        /// <summary>
        /// Counts samples per pixel as they appear in unpacked rows; alpha is included for stepping
        /// but is not copied to the image. Unknown types give 0.
        /// </summary>
        private int getComponentCount()
        {
            switch (m_colorType)
            {
                case ColorType.Grayscale:
                case ColorType.Indexed:
                    return 1;

                case ColorType.Rgb:
                    return 3;

                case ColorType.GrayscaleAndAlpha:
                    return 2; // alpha ignored

                case ColorType.RgbAndAlpha:
                    return 4; // alpha ignored
            }

            return 0;
        }

        //         what we need to read         image bytes per pixel
        // index      1 byte   (4/8 bits)                    1
        // gray       1 byte   (1/2/4/8 bits)                1
        // gray+a     2 bytes  (8 + 8 bits)                  1
        // RGB        3 bytes  (8 + 8 + 8 bits)              3
        // RGBA       4 bytes  (8 + 8 + 8 + 8 bits)          3
        //
        private int getBytesPerPixel()
        {
            int size = 1;
            if (ActiveFrame.Image.BitsPerComponent == 16)
                size = 2;

            switch (m_colorType)
            {
                case ColorType.Rgb:
                    return size * 3;

                case ColorType.Indexed:
                    return 1; // always 1

                case ColorType.GrayscaleAndAlpha:
                    return size * 2; // alpha ignored

                case ColorType.RgbAndAlpha:
                    return size * 4; // alpha ignored
            }

            return size;
        }

        /// <summary>
        /// Sizes the decoded output after reduction to 8 bits and removal of alpha. For example,
        /// 4-bit gray with width 10 gives (40 + 7) / 8 = 5 bytes per row, and RGBA with width 10
        /// and height 2 gives 60.
        /// </summary>
        private int getImageLength()
        {
            int bitsPerComponent = fixBitsPerComponent(ActiveFrame.Image.BitsPerComponent);
            switch (m_colorType)
            {
                case ColorType.Grayscale:
                    return toLength(((long)bitsPerComponent * ActiveFrame.Image.Width + 7) / 8 * ActiveFrame.Image.Height);

                case ColorType.Rgb:
                    return toLength((long)ActiveFrame.Image.Width * 3 * ActiveFrame.Image.Height);

                case ColorType.Indexed:
                    return toLength(((long)bitsPerComponent * ActiveFrame.Image.Width + 7) / 8 * ActiveFrame.Image.Height);

                case ColorType.GrayscaleAndAlpha:
                    return toLength((long)ActiveFrame.Image.Width * ActiveFrame.Image.Height); // 8 bits per pixel, alpha ignored

                case ColorType.RgbAndAlpha:
                    return toLength((long)ActiveFrame.Image.Width * 3 * ActiveFrame.Image.Height); // 8 bits per component, alpha ignored
            }

            return -1;
        }

        /// <summary>
        /// Inflates the whole IDAT stream first, then unfilters and scatters pixels into
        /// decodedRows, and copies the first imageLength bytes into m_imageBytes.
        /// </summary>
        private void decodeImageBytes(VirtualStream packedData, int bytesPerPixel, int imageLength)
        {
            VirtualStream unpackedData = FlateCodec.Decode(packedData);
            unpackedData.Seek(0, System.IO.SeekOrigin.Begin);

            BytesWrapper decodedRows = new BytesWrapper();
            PngDecoder decoder = new PngDecoder(this, m_inputChannelCount, ActiveFrame.Image.BitsPerComponent, bytesPerPixel, ActiveFrame.Image.Width);
            decoder.Decode(unpackedData, m_interlaceMethod, ActiveFrame.Image.Width, ActiveFrame.Image.Height, decodedRows);

            m_imageBytes = new byte[imageLength];
            decodedRows.Seek(0, System.IO.SeekOrigin.Begin);
            decodedRows.Read(m_imageBytes, 0, imageLength);
        }

        /// <summary>
        /// A soft mask uses one byte per pixel. A stencil mask uses one bit per pixel with each row
        /// padded to a byte, so width 10 needs 2 bytes per row.
        /// </summary>
        private void prepareMaskBytes()
        {
            if (m_haveSemiTransparentColors)
            {
                m_maskImageBytes = new byte[toLength((long)ActiveFrame.Image.Width * ActiveFrame.Image.Height)];
                return;
            }

            if (m_needsMaskImage)
                m_maskImageBytes = new byte[toLength(((ActiveFrame.Image.Width + 7L) / 8) * ActiveFrame.Image.Height)];
        }

        /// <summary>
        /// Called by PngDecoder for every decoded row. offsetX and step place the pixels of an
        /// Adam7 pass within the full image row.
        /// </summary>
        private void setMaskBytes(int[] unpackedRow, int offsetX, int step, int y, int width, int bytesPerPixel)
        {
            if (m_haveSemiTransparentColors)
                setSTMaskBytes(unpackedRow, bytesPerPixel, offsetX, step, y, width);
            else if (m_needsMaskImage)
                setMaskBytes(unpackedRow, offsetX, step, y, width);
        }

        /// <summary>
        /// For alpha types, the alpha sample follows the color samples, at m_inputChannelCount × p
        /// + bytesPerPixel. For RGBA, pixel 2 uses index 4·2 + 3 = 11. Otherwise the image is
        /// indexed and alpha comes from tRNS.
        /// </summary>
        private void setSTMaskBytes(int[] unpackedRow, int bytesPerPixel, int offsetX, int step, int y, int width)
        {
            int imageWidth = ActiveFrame.Image.Width;
            int pixelOffsetX = offsetX;
            if ((m_colorType & ColorType.GrayscaleAndAlpha) != 0)
            {
                // sometimes png can contain 16-bit grayscale images, it is better to level it to 8 bit at load time
                if (ActiveFrame.Image.BitsPerComponent == 16)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        int idx = x * m_inputChannelCount + bytesPerPixel;
                        // Keeps the high byte, so 0xABCD becomes 0xAB.
                        unpackedRow[idx] = Utils.UShiftRight(unpackedRow[idx], 8);
                    }
                }

                for (int p = 0; p < width; ++p)
                {
                    // Mask samples are 8 bits, one per pixel, so the row stride equals the image
                    // width.
                    PngUtils.SetPixel(m_maskImageBytes, unpackedRow, m_inputChannelCount * p + bytesPerPixel, 1, pixelOffsetX, y, 8, imageWidth);
                    pixelOffsetX += step;
                }
            }
            else
            {
                int[] row = new int[1];
                for (int p = 0; p < width; ++p)
                {
                    int idx = unpackedRow[p];
                    // Palette indexes past the end of tRNS are fully opaque.
                    if (idx < m_transparencyPalette.Length)
                        row[0] = m_transparencyPalette[idx];
                    else
                        row[0] = 255;

                    PngUtils.SetPixel(m_maskImageBytes, row, 0, 1, pixelOffsetX, y, 8, imageWidth);
                    pixelOffsetX += step;
                }
            }
        }

        /// <summary>
        /// Writes 1 for pixels whose index has alpha 0 or whose samples equal the key color, and 0
        /// otherwise. Samples are compared before reduction, so 16-bit keys match 16-bit values.
        /// </summary>
        private void setMaskBytes(int[] unpackedRow, int offsetX, int step, int y, int width)
        {
            int maskComponentCount = 1;
            int imageWidth = ActiveFrame.Image.Width;
            // Stencil rows are packed one bit per pixel and padded to whole bytes, matching
            // prepareMaskBytes.
            int bytesPerRow = (imageWidth + 7) / 8;

            int[] row = new int[maskComponentCount];
            int pixelOffsetX = offsetX;
            if (m_colorType == ColorType.Indexed)
            {
                for (int p = 0; p < width; p++)
                {
                    int idx = unpackedRow[p];
                    if (idx < m_transparencyPalette.Length)
                    {
                        if (m_transparencyPalette[idx] == 0)
                            row[0] = 1;
                        else
                            row[0] = 0;
                    }

                    PngUtils.SetPixel(m_maskImageBytes, row, 0, maskComponentCount, pixelOffsetX, y, 1, bytesPerRow);
                    pixelOffsetX += step;
                }
            }
            else if (m_colorType == ColorType.Grayscale)
            {
                for (int p = 0; p < width; p++)
                {
                    int gray = unpackedRow[p];
                    if (gray == m_transparentRed)
                        row[0] = 1;
                    else
                        row[0] = 0;

                    PngUtils.SetPixel(m_maskImageBytes, row, 0, 1, pixelOffsetX, y, 1, bytesPerRow);
                    pixelOffsetX += step;
                }
            }
            else if (m_colorType == ColorType.Rgb)
            {
                for (int p = 0; p < width; p++)
                {
                    int idx = m_inputChannelCount * p;
                    if (unpackedRow[idx] == m_transparentRed && unpackedRow[idx + 1] == m_transparentGreen && unpackedRow[idx + 2] == m_transparentBlue)
                        row[0] = 1;
                    else
                        row[0] = 0;

                    PngUtils.SetPixel(m_maskImageBytes, row, 0, 1, pixelOffsetX, y, 1, bytesPerRow);
                    pixelOffsetX += step;
                }
            }
        }

        /// <summary>
        /// BitsPerComponent drops to 8 because decoding wrote 8-bit samples and the undecoded path
        /// only occurs for depths of 8 or less.
        /// </summary>
        private void setMaskAndStoreBytes(VirtualStream packedData)
        {
            if (ActiveFrame.Image.BitsPerComponent == 16)
                ActiveFrame.Image.BitsPerComponent = 8;

            if (m_imageBytes != null)
            {
                BytesWrapper rgbData = new BytesWrapper(m_imageBytes);
                ActiveFrame.Image.DictionaryStream.SetStream(rgbData, Filter.None);
            }
            else
            {
                // Stores the IDAT data unchanged. Predictor 15 tells the reader that each row
                // starts with its own PNG filter byte.
                ActiveFrame.Image.DictionaryStream.SetStream(packedData, Filter.FlateDecode);

                PdfDictionaryImpl decodeParams = new PdfDictionaryImpl();
                decodeParams.AddNumber("BitsPerComponent", ActiveFrame.Image.BitsPerComponent);
                decodeParams.AddNumber("Predictor", 15);
                decodeParams.AddNumber("Columns", ActiveFrame.Image.Width);
                // Indexed is checked by name because its value has bit 2 set and would otherwise
                // report 3 colors.
                if (m_colorType == ColorType.Indexed || (m_colorType & ColorType.Rgb) == 0)
                    decodeParams.AddNumber("Colors", 1);
                else
                    decodeParams.AddNumber("Colors", 3);

                ActiveFrame.Image.DecodeParams = decodeParams;

                if (ActiveFrame.Image.BitsPerComponent == 16)
                    m_document.EnsureVersionIs(PdfVersion.Pdf15);
            }

            // Reached only for non-indexed images without an iCCP space. When GetArray yields an
            // array it is used directly; otherwise the object is wrapped in a one-element array.
            if (ActiveFrame.Image.ColorSpace == null)
            {
                PdfObjectImpl colorSpaceObject = getColorSpaceObject();
                PdfArrayImpl arr = m_document.GetArray(colorSpaceObject);
                if (arr != null)
                {
                    ActiveFrame.Image.ColorSpace = arr;
                }
                else
                {
                    PdfArrayImpl colorSpace = new PdfArrayImpl();
                    colorSpace.Add(colorSpaceObject);
                    ActiveFrame.Image.ColorSpace = colorSpace;
                }
            }

            // A soft mask uses 8-bit gray and raises the document to PDF 1.4. A stencil mask uses
            // 1 bit per pixel. Both use the uncompressed bytes built during decoding.
            if (m_haveSemiTransparentColors || m_needsMaskImage)
            {
                ImageImpl maskImage = new ImageImpl(m_document);
                maskImage.Register();
                maskImage.Width = ActiveFrame.Image.Width;
                maskImage.Height = ActiveFrame.Image.Height;
                maskImage.ComponentCount = 1; // grayscale
                if (m_haveSemiTransparentColors)
                {
                    m_document.EnsureVersionIs(PdfVersion.Pdf14);
                    maskImage.BitsPerComponent = 8;
                }
                else if (m_needsMaskImage)
                {
                    maskImage.BitsPerComponent = 1;
                }

                maskImage.ConvertToMask(true);
                maskImage.AddDefaultColorSpaceIfNeeded();

                BytesWrapper data = new BytesWrapper(m_maskImageBytes);
                maskImage.DictionaryStream.SetStream(data, Filter.None);
                ActiveFrame.Image.MaskImage = maskImage;
            }
        }

        /// <summary>
        /// Unfilters the inflated stream with PngPredictorDecoder, unpacks samples to ints and
        /// writes them to the output stream. It also hands each row to the owner to build the mask.
        /// </summary>
        private class PngDecoder
        {
            private PngImage m_owner;
            private PngPredictorDecoder m_decoder;
            private VirtualStream m_outputStream;

            public PngDecoder(PngImage owner, int componentCount, int bitsPerComponent, int bytesPerPixel, int width)
            {
                m_owner = owner;
                m_decoder = new PngPredictorDecoder(componentCount, bitsPerComponent, bytesPerPixel, width);
            }

            /// <summary>
            /// For Adam7, each call gives a pass's x and y offset, steps and size. For a 10×10
            /// image, pass 1 covers 2×2 pixels at x 0 and 8, and pass 2 covers 1×2 at x 4. Passes
            /// are stored one after another, so they must run in this order.
            /// </summary>
            public void Decode(VirtualStream imageStream, InterlacingScheme interlaceMethod, int imageWidth, int imageHeight, VirtualStream result)
            {
                m_outputStream = result;
                if (interlaceMethod == InterlacingScheme.NoInterlace)
                {
                    decodeDataChunk(imageStream, 0, 0, 1, 1, imageWidth, imageHeight);
                }
                else // we have interlacing
                {
                    decodeDataChunk(imageStream, 0, 0, 8, 8, (imageWidth + 7) / 8, (imageHeight + 7) / 8);
                    decodeDataChunk(imageStream, 4, 0, 8, 8, (imageWidth + 3) / 8, (imageHeight + 7) / 8);
                    decodeDataChunk(imageStream, 0, 4, 4, 8, (imageWidth + 3) / 4, (imageHeight + 3) / 8);
                    decodeDataChunk(imageStream, 2, 0, 4, 4, (imageWidth + 1) / 4, (imageHeight + 3) / 4);
                    decodeDataChunk(imageStream, 0, 2, 2, 4, (imageWidth + 1) / 2, (imageHeight + 1) / 4);
                    decodeDataChunk(imageStream, 1, 0, 2, 2, imageWidth / 2, (imageHeight + 1) / 2);
                    decodeDataChunk(imageStream, 0, 1, 1, 2, imageWidth, imageHeight / 2);
                }
            }

            /// <summary>
            /// Returns color samples per pixel without alpha. It sets how many samples
            /// setImageBytes copies and where the alpha sample starts in setSTMaskBytes.
            /// </summary>
            private static int getBytesPerPixel(ColorType colorType)
            {
                switch (colorType)
                {
                    case ColorType.Grayscale:
                    case ColorType.Indexed:
                    case ColorType.GrayscaleAndAlpha:
                        return 1;

                    case ColorType.Rgb:
                    case ColorType.RgbAndAlpha:
                        return 3;
                }

                return 0;
            }

            /// <summary>
            /// Decodes one pass of chunkWidth × chunkHeight pixels. Each returned row is passed
            /// back into the next ReadDecodeRow call. Truncated data ends this pass quietly, and
            /// later passes then stop at once.
            /// </summary>
            private void decodeDataChunk(VirtualStream imageStream, int offsetX, int offsetY, int stepX, int stepY, int chunkWidth, int chunkHeight)
            {
                byte[] curr = m_decoder.CreateRow(chunkWidth);

                for (int y = offsetY, k = 0; k < chunkHeight; y += stepY, ++k)
                {
                    if (imageStream.Position >= imageStream.Length)
                        return; // no more data

                    curr = m_decoder.ReadDecodeRow(imageStream, curr);
                    decodeRow(curr, offsetX, stepX, y, chunkWidth);
                }
            }

            /// <summary>
            /// Both writers get the same unpacked row; the image is written first, and any in-place
            /// change to the alpha sample in setSTMaskBytes does not reach the color samples.
            /// </summary>
            private void decodeRow(byte[] row, int offsetX, int step, int y, int width)
            {
                int[] unpackedRow = unpackRow(row);

                int bytesPerPixel = getBytesPerPixel(m_owner.m_colorType);
                setImageBytes(unpackedRow, bytesPerPixel, offsetX, step, y, width);
                m_owner.setMaskBytes(unpackedRow, offsetX, step, y, width, bytesPerPixel);
            }

            /// <summary>
            /// Samples of 8 bits are copied. Samples of 16 bits combine big-endian pairs, so 0x12,
            /// 0x34 gives 0x1234. Smaller depths split each byte from the high bits down; at 2
            /// bits, 0xB4 gives 2, 3, 1, 0. Padding bits at the end of a row add extra values that
            /// callers never reach.
            /// </summary>
            private int[] unpackRow(byte[] row)
            {
                if (m_decoder.BitsPerComponent == 8)
                {
                    int[] tmp = new int[row.Length];
                    for (int i = 0; i < tmp.Length; ++i)
                        tmp[i] = row[i];

                    return tmp;
                }

                if (m_decoder.BitsPerComponent == 16)
                {
                    int[] tmp16 = new int[row.Length / 2];
                    for (int i = 0; i < tmp16.Length; ++i)
                        tmp16[i] = (row[i * 2] << 8) + row[i * 2 + 1];

                    return tmp16;
                }

                int[] unpackedRow = new int[row.Length * 8 / m_decoder.BitsPerComponent];
                int unpackedRowCount = 0;
                int valuesPerByte = 8 / m_decoder.BitsPerComponent;
                int mask = (1 << m_decoder.BitsPerComponent) - 1;
                for (int i = 0; i < row.Length; ++i)
                {
                    for (int j = valuesPerByte - 1; j >= 0; --j)
                        unpackedRow[unpackedRowCount++] = (Utils.UShiftRight(row[i], m_decoder.BitsPerComponent * j) & mask);
                }

                return unpackedRow;
            }

            /// <summary>
            /// The stride uses 8 bits for 16-bit input because output samples are stored as 8 bits,
            /// while SetPixel still gets the source depth. It also uses the full image width, so
            /// pixels from an interlaced pass land in full-size rows.
            /// </summary>
            private void setImageBytes(int[] unpackedRow, int bytesPerPixel, int offsetX, int step, int y, int width)
            {
                int pixelOffsetX = offsetX;

                int bitsPerComponent = m_decoder.BitsPerComponent;
                if (bitsPerComponent == 16)
                    bitsPerComponent = 8;

                int bytesPerRow = PngUtils.CalculateBytesPerRow(bytesPerPixel, bitsPerComponent, m_decoder.Width);

                for (int p = 0; p < width; ++p)
                {
                    PngUtils.SetPixel(m_outputStream, unpackedRow, m_decoder.ComponentCount * p, bytesPerPixel, pixelOffsetX, y, m_decoder.BitsPerComponent, bytesPerRow);
                    pixelOffsetX += step;
                }
            }
        }
    }
}
