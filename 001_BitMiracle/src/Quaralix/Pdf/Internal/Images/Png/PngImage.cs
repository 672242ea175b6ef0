/*
 * Loads a PNG stream as a single-frame PDF image. LoadFrame checks the signature, then walks the
 * chunks: IDAT bytes are gathered into one compressed stream, and header, palette, colour,
 * resolution, transparency and iTXt data are kept in fields. The transparency fields decide the
 * path. If no pixel access is needed, the deflated data is embedded as-is with predictor
 * parameters. Otherwise it is inflated and run through PngImageDecoder, which calls back into
 * setMaskBytes to fill an 8-bit soft mask or a 1-bit mask. The colour space comes from iCCP, XMP,
 * or gamma and chromaticities (Device, CalGray or CalRGB), and palette images wrap it in an
 * Indexed array.
 */
using System;
using System.Collections.Generic;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Codecs;
using BitMiracle.Quaralix.Streams;
using BitMiracle.Quaralix.Pdf.Internal.Colors;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Pdf.Internal.Xmp;

namespace BitMiracle.Quaralix.Pdf.Internal.Images.Png
{
    internal class PngImage : ImageFramesImpl
    {
        /// <summary>
        /// Only this first half of the signature is used by ProbeFileMarker; readFileHeader checks
        /// both halves in order.
        /// </summary>
        private static readonly byte[] FirstFileMarkerPart = { 0x89, 0x50, 0x4E, 0x47 };
        private static readonly byte[] SecondFileMarkerPart = { 0x0D, 0x0A, 0x1A, 0x0A };
        private const string Header = "IHDR";
        private const string Palette = "PLTE";
        private const string ImageData = "IDAT";
        private const string End = "IEND";
        private const string Chromaticities = "cHRM";
        private const string Gamma = "gAMA";
        private const string Profile = "iCCP";
        private const string Physical = "pHYs";
        private const string UsesRGB = "sRGB";
        private const string Transparency = "tRNS";
        private const string InternationalText = "iTXt";
        /// <summary>
        /// Tolerance for every float comparison below, such as testing whether gamma still equals
        /// its default 1.0 or whether a chromaticity is nonzero.
        /// </summary>
        private const float Eps = 0.0001f;

        /// <summary>
        /// -1 means no 16-bit colour key was read. For grayscale, m_transparentRed alone holds the
        /// transparent gray value. Any value of 0 or more forces a 1-bit mask image in
        /// processTransparencyPalette.
        /// </summary>
        private int m_transparentRed = -1;
        private int m_transparentGreen = -1;
        private int m_transparentBlue = -1;

        private PngColorType m_colorType;
        private PngInterlacingScheme m_interlaceMethod;

        private byte[] m_palette;
        private byte[] m_transparencyPalette;

        /// <summary>
        /// Set for palette images with a partial-alpha entry and for colour types with an alpha
        /// channel. It selects an 8-bit soft mask with one byte per pixel.
        /// </summary>
        private bool m_haveSemiTransparentColors;
        /// <summary>
        /// Set when transparency can only be expressed as a 1-bit mask: several fully transparent
        /// palette entries, or a 16-bit colour key.
        /// </summary>
        private bool m_needsMaskImage;

        /// <summary>
        /// Decoded pixel bytes. This stays null when the data is embedded still compressed, and
        /// setImageData uses that to choose its branch.
        /// </summary>
        private Stream m_imageBytes;
        private byte[] m_maskImageBytes;
        private int m_inputChannelCount;

        private bool m_chromaticitiesFound;

        private float m_redX;
        private float m_redY;

        private float m_greenX;
        private float m_greenY;

        private float m_blueX;
        private float m_blueY;

        private float m_whitePointX;
        private float m_whitePointY;

        /// <summary>
        /// 1.0 means no gamma information. Together with m_chromaticitiesFound being false, it lets
        /// getColorSpaceObject fall back to a Device colour space.
        /// </summary>
        private float m_gamma = 1.0f;

        private List<XmpSchemaImpl> m_xmpSchemas;

        public PngImage(IDocument doc) : base(doc)
        {
        }

        /// <summary>
        /// Compares only as many bytes as the first signature part holds, so a caller can probe
        /// with a short header buffer.
        /// </summary>
        public static bool ProbeFileMarker(byte[] marker)
        {
            return Utils.ArePartiallyEqual(marker, FirstFileMarkerPart, FirstFileMarkerPart.Length);
        }

        public override void LoadFrame(int index)
        {
            // PNG holds a single frame here, so any index other than 0 is rejected.
            if (index != 0)
                throw new ArgumentOutOfRangeException("index");

            Stream packedData = null;
            // PNG stores multi-byte integers big-endian, so every ReadInt and ReadShort below
            // relies on this mode.
            using (BinaryStream data = new BinaryStream(m_stream, BinaryStream.EndianMode.BigEndian))
            {
                readFileHeader(data);
                packedData = m_document.CreateStream(0);
                readChunks(data, packedData);
            }

            // Order matters. attachPalette sets ColorSpace, so setColorSpace later returns early.
            // processTransparencyPalette must run before decoding, because its flags decide
            // whether to decode and how large the mask buffer is.
            attachPalette();
            processTransparencyPalette();
            decodeDataIfNeeded(packedData);

            // setImageData needs m_imageBytes from the decode step, and setMaskImage needs the
            // mask bytes the decoder filled through callbacks.
            setImageData(packedData);
            setColorSpace();
            setMaskImage();

            ActiveFrame.Image.DecodeArray = ActiveFrame.Image.GetDefaultDecodeArray();
            ActiveFrame.Image.AddDefaultColorSpaceIfNeeded();
        }

        protected override void constructFrames()
        {
        }

        private static void readFileHeader(BinaryStream data)
        {
            byte[] marker = new byte[4];
            data.Read(marker, 0, marker.Length);
            // Any mismatch in either signature half stops loading before any chunk is read.
            if (!ProbeFileMarker(marker))
                throw new InvalidOperationException();

            data.Read(marker, 0, marker.Length);
            if (!Utils.ArePartiallyEqual(marker, SecondFileMarkerPart, SecondFileMarkerPart.Length))
                throw new InvalidOperationException();
        }

        private static string readChunkName(BinaryStream data)
        {
            byte[] chunk = new byte[4];
            data.Read(chunk, 0, chunk.Length);
            return StringUtils.Latin1Encoding.GetString(chunk);
        }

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
        /// IDAT chunks are appended in file order to one stream, so several IDAT chunks become one
        /// continuous deflate stream.
        /// </summary>
        private static void readImageDataChunk(BinaryStream data, int chunkLength, Stream packedData)
        {
            byte[] chunk = new byte[chunkLength];
            data.Read(chunk, 0, chunk.Length);
            packedData.Write(chunk, 0, chunk.Length);
        }

        /// <summary>
        /// Each chunk is a 4-byte length, a 4-byte name, the data, then a 4-byte CRC. Every handler
        /// must leave the position at the end of the chunk data, or the CRC skip lands in the wrong
        /// place and the next length is misread.
        /// </summary>
        private void readChunks(BinaryStream data, Stream packedData)
        {
            while (true)
            {
                int chunkLength;
                data.ReadInt(out chunkLength);
                // The length is read as a signed int, so values of 2^31 or more arrive negative
                // and are rejected here.
                if (chunkLength < 0)
                    throw new UnsupportedImageException("PNG image data is invalid.");

                string chunkName = readChunkName(data);
                // Names must be exactly four letters; anything else means the stream is misaligned
                // or damaged.
                if (!chunkNameIsValid(chunkName))
                    throw new UnsupportedImageException("PNG image data is invalid.");

                // A declared length that runs past the end of the stream is rejected before any
                // handler allocates a buffer of that size.
                if (chunkLength > data.Length - data.Position)
                    throw new UnsupportedImageException("PNG image data is invalid.");

                // IEND ends the walk; its CRC and anything after it are never read.
                if (chunkName == End)
                    break;

                processChunk(chunkName, chunkLength, data, packedData);

                // skip CRC
                data.Position += 4;
            }
        }

        /// <summary>
        /// Dispatches one chunk by name. Unknown chunks are skipped by their declared length, which
        /// keeps the stream aligned.
        /// </summary>
        private void processChunk(string chunkName, int chunkLength, BinaryStream data, Stream packedData)
        {
            switch (chunkName)
            {
                case Header:
                    readHeaderChunk(data);
                    break;

                case Palette:
                    readPaletteChunk(data, chunkLength);
                    break;

                case ImageData:
                    readImageDataChunk(data, chunkLength, packedData);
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

                case InternationalText:
                    readInternationalTextChunk(data, chunkLength);
                    break;

                default:
                    // Let's ignore other chunks
                    data.Position += chunkLength;
                    break;
            }
        }

        /// <summary>
        /// Reads exactly 13 bytes: width, height, bit depth, colour type, two skipped method bytes
        /// and the interlace method.
        /// </summary>
        private void readHeaderChunk(BinaryStream data)
        {
            int intParameter;
            data.ReadInt(out intParameter);
            ActiveFrame.Image.Width = intParameter;

            data.ReadInt(out intParameter);
            ActiveFrame.Image.Height = intParameter;

            ActiveFrame.Image.BitsPerComponent = data.ReadByte();
            m_colorType = (PngColorType)data.ReadByte();

            // skip compression and filter method bytes
            data.ReadByte();
            data.ReadByte();

            // interlace method byte
            m_interlaceMethod = (PngInterlacingScheme)data.ReadByte();
        }

        /// <summary>
        /// The bytes are always read so the stream advances, but they are kept only for indexed
        /// images. PLTE in a truecolour file is ignored.
        /// </summary>
        private void readPaletteChunk(BinaryStream data, int chunkLength)
        {
            byte[] chunk = new byte[chunkLength];
            data.Read(chunk, 0, chunk.Length);
            if (m_colorType == PngColorType.Indexed)
            {
                m_palette = chunk;
            }
        }

        /// <summary>
        /// Each value is stored times 100000, so a raw 31270 becomes 0.3127. The chromaticities
        /// count as found only if all eight values are at least Eps in magnitude.
        /// </summary>
        private void readChromaticitiesChunk(BinaryStream data)
        {
            int intParameter;
            data.ReadInt(out intParameter);
            m_whitePointX = intParameter / 100000.0f;

            data.ReadInt(out intParameter);
            m_whitePointY = intParameter / 100000.0f;

            data.ReadInt(out intParameter);
            m_redX = intParameter / 100000.0f;

            data.ReadInt(out intParameter);
            m_redY = intParameter / 100000.0f;

            data.ReadInt(out intParameter);
            m_greenX = intParameter / 100000.0f;

            data.ReadInt(out intParameter);
            m_greenY = intParameter / 100000.0f;

            data.ReadInt(out intParameter);
            m_blueX = intParameter / 100000.0f;

            data.ReadInt(out intParameter);
            m_blueY = intParameter / 100000.0f;

            // If a later gAMA arrives while this is still false, setDefaultChromaticities replaces
            // these values.
            m_chromaticitiesFound = Math.Abs(m_whitePointX) >= Eps
                && Math.Abs(m_whitePointY) >= Eps
                && Math.Abs(m_redX) >= Eps
                && Math.Abs(m_redY) >= Eps
                && Math.Abs(m_greenX) >= Eps
                && Math.Abs(m_greenY) >= Eps
                && Math.Abs(m_blueX) >= Eps
                && Math.Abs(m_blueY) >= Eps;
        }

        /// <summary>
        /// Gamma is stored as 100000 times its reciprocal. For example, 45455 gives 100000 / 45455
        /// ≈ 2.2. A zero value is ignored, so it cannot cause a division by zero.
        /// </summary>
        private void readGammaChunk(BinaryStream data)
        {
            int intParameter;
            data.ReadInt(out intParameter);
            if (intParameter != 0)
            {
                m_gamma = 100000.0f / intParameter;
                if (!m_chromaticitiesFound)
                    setDefaultChromaticities();
            }
        }

        /// <summary>
        /// Fixed chromaticity values, used when gamma is known without a usable cHRM chunk. gAMA
        /// without chromaticities therefore still yields a complete CalRGB description.
        /// </summary>
        private void setDefaultChromaticities()
        {
            m_whitePointX = 0.3127f;
            m_whitePointY = 0.3290f;

            m_redX = 0.6400f;
            m_redY = 0.3300f;

            m_greenX = 0.3000f;
            m_greenY = 0.6000f;

            m_blueX = 0.1500f;
            m_blueY = 0.0600f;

            m_chromaticitiesFound = true;
        }

        /// <summary>
        /// Skips the null-terminated profile name, reading at most 80 bytes, and the compression
        /// byte. It treats the rest as the deflated profile. For example, chunkLength 100 with a
        /// 3-letter name (4 bytes with terminator) leaves 100 - 4 - 1 = 95 profile bytes.
        /// </summary>
        private void readProfileChunk(BinaryStream data, int chunkLength)
        {
            byte[] ch = new byte[1];
            int remainderLength = chunkLength;
            for (int i = 0; i < 80; ++i)
            {
                data.Read(ch, 0, ch.Length);
                --remainderLength;
                if (ch[0] == 0)
                {
                    break;
                }
            }

            // skip compression method bytes
            data.ReadByte();
            --remainderLength;

            byte[] profile = new byte[remainderLength];
            data.Read(profile, 0, profile.Length);

            Stream packedData = m_document.CreateStream(profile);
            Stream data2 = m_document.CreateStream(0);
            FlateCodec.Decode(packedData, data2);

            ColorProfileImpl profileImpl = new ColorProfileImpl(m_document, data2);
            // Setting ColorSpace here takes priority over everything else: getColorSpaceObject
            // returns it as the base for Indexed, and setColorSpace then leaves it alone.
            ActiveFrame.Image.ColorSpace = profileImpl.GetColorSpaceObject();
        }

        private void readPhysicalChunk(BinaryStream data)
        {
            int resX;
            data.ReadInt(out resX);
            int resY;
            data.ReadInt(out resY);
            // Units other than 1 give only an aspect ratio, so DPI is left unchanged. With unit 1,
            // for example, 2835 ppm × 0.0254 gives about 72 dpi.
            int unit = data.ReadByte();
            if (unit == 1)
            {
                // ppm
                // convert ppm to dpi, 25.4mm per inch
                ActiveFrame.Image.DpiX = resX * 0.0254f;
                ActiveFrame.Image.DpiY = resY * 0.0254f;
            }
        }

        private void readUsessRGBChunk(BinaryStream data)
        {
            // The intent is written only when the byte falls inside the enum's known range; its
            // enum name becomes the PDF Intent name.
            int ri = data.ReadByte();
            RenderingIntent intent = (RenderingIntent)ri;
            if (intent >= RenderingIntent.Perceptual && intent <= RenderingIntent.AbsoluteColorimetric)
                ActiveFrame.Image.DictionaryStream.AddName("Intent", intent.ToString());

            // Overrides any earlier gAMA and cHRM values; a gAMA or cHRM chunk that comes later
            // overrides these in turn.
            m_gamma = 2.2f;
            setDefaultChromaticities();
        }

        /// <summary>
        /// remainderLength tracks the unread bytes. The helpers subtract what they consume, and the
        /// final skip moves past the rest. Colour types with alpha have no case here, so their
        /// whole chunk is skipped.
        /// </summary>
        private void readTransparencyChunk(BinaryStream data, int chunkLength)
        {
            int remainderLength = chunkLength;
            switch (m_colorType)
            {
                case PngColorType.Grayscale:
                    readColorType0TransparencyChunk(data, ref remainderLength);
                    break;

                case PngColorType.Rgb:
                    readColorType2TransparencyChunk(data, ref remainderLength);
                    break;

                case PngColorType.Indexed:
                    readColorType3TransparencyChunk(data, ref remainderLength);
                    break;
            }

            data.Position += remainderLength;
        }

        private void readInternationalTextChunk(BinaryStream data, int chunkLength)
        {
            m_xmpSchemas = PngTextChunkReader.ReadInternationalChunk(data, chunkLength, m_document.OnError);
        }

        /// <summary>
        /// The 16-bit value is masked to keep it unsigned. For 8-bit and lower depths it becomes a
        /// colour-key MaskColor [g g]. At 16 bits it is kept for the per-pixel 1-bit mask instead.
        /// </summary>
        private void readColorType0TransparencyChunk(BinaryStream data, ref int remainderLength)
        {
            if (remainderLength < 2)
                return;

            short trans;
            data.ReadShort(out trans);
            int transparentGray = trans & 0xFFFF;
            remainderLength -= 2;

            if (ActiveFrame.Image.BitsPerComponent == 16)
            {
                m_transparentRed = transparentGray;
            }
            else
            {
                PdfArrayImpl colorMask = new PdfArrayImpl();
                colorMask.AddNumber(transparentGray);
                colorMask.AddNumber(transparentGray);
                ActiveFrame.Image.MaskColor = colorMask;
            }
        }

        /// <summary>
        /// Same as the grayscale case with three samples. The colour-key array holds a min/max pair
        /// per component: [r r g g b b].
        /// </summary>
        private void readColorType2TransparencyChunk(BinaryStream data, ref int remainderLength)
        {
            if (remainderLength < 6)
                return;

            short trans;
            data.ReadShort(out trans);
            int red = trans & 0xFFFF;

            data.ReadShort(out trans);
            int green = trans & 0xFFFF;

            data.ReadShort(out trans);
            int blue = trans & 0xFFFF;

            remainderLength -= 6;

            if (ActiveFrame.Image.BitsPerComponent == 16)
            {
                m_transparentRed = red;
                m_transparentGreen = green;
                m_transparentBlue = blue;
            }
            else
            {
                PdfArrayImpl colorMask = new PdfArrayImpl();
                colorMask.AddNumber(red);
                colorMask.AddNumber(red);
                colorMask.AddNumber(green);
                colorMask.AddNumber(green);
                colorMask.AddNumber(blue);
                colorMask.AddNumber(blue);

                ActiveFrame.Image.MaskColor = colorMask;
            }
        }

        /// <summary>
        /// Each byte is the alpha of the palette entry with that index. Entries past the end of
        /// this array are treated as opaque by the mask builders.
        /// </summary>
        private void readColorType3TransparencyChunk(BinaryStream data, ref int remainderLength)
        {
            if (remainderLength <= 0)
                return;

            m_transparencyPalette = new byte[remainderLength];
            data.Read(m_transparencyPalette, 0, m_transparencyPalette.Length);
            remainderLength = 0;
        }

        /// <summary>
        /// The Indexed array is [/Indexed base hival lookup], where hival is the last index. For
        /// example, a 768-byte palette gives 768 / 3 - 1 = 255.
        /// </summary>
        private void attachPalette()
        {
            if (m_colorType == PngColorType.Indexed)
            {
                PdfArrayImpl indexed = new PdfArrayImpl();
                indexed.AddName("Indexed");
                indexed.Add(getColorSpaceObject());

                indexed.AddNumber(m_palette.Length / 3 - 1);
                indexed.Add(PdfStringImpl.CreateHexString(m_palette));

                ActiveFrame.Image.ColorSpace = indexed;
            }
        }

        /// <summary>
        /// Uses XMP only when both a photoshop and an exif schema exist; if a prefix repeats, the
        /// last schema with it wins. It returns null whenever the data is incomplete or not one of
        /// the two handled modes, so the caller falls through to gamma-based selection.
        /// </summary>
        private PdfObjectImpl getXmpColorSpaceObject()
        {
            if (m_xmpSchemas == null)
                return null;

            XmpSchemaImpl exifSchema = null;
            XmpSchemaImpl photoshopSchema = null;
            foreach (XmpSchemaImpl schema in m_xmpSchemas)
            {
                if (schema.Prefix == "photoshop")
                    photoshopSchema = schema;
                else if (schema.Prefix == "exif")
                    exifSchema = schema;
            }

            if (photoshopSchema == null || exifSchema == null)
                return null;

            XmpPropertyImpl colorMode = photoshopSchema.Properties["ColorMode"];
            XmpPropertyImpl colorSpace = exifSchema.Properties["ColorSpace"];
            if (colorMode == null || colorSpace == null)
                return null;

            // If the image uses some other color space, we can't use this data safely
            if (colorSpace.Value.ToString() != "65535")
                return null;

            string s = colorMode.Value.ToString();
            if (s == "1") // Grayscale
                return PdfNameImpl.CreateFromName("DeviceGray");
            else if (s == "3") // RGB
                return PdfNameImpl.CreateFromName("DeviceRGB");

            return null;
        }

        /// <summary>
        /// Priority: an existing ColorSpace (from iCCP), then XMP, then Device spaces when there is
        /// no gamma or chromaticity data, else calibrated spaces. Colour types sharing no bit with
        /// Rgb are treated as gray.
        /// </summary>
        private PdfObjectImpl getColorSpaceObject()
        {
            PdfObjectImpl obj = ActiveFrame.Image.ColorSpace;
            if (obj != null)
                return obj;

            obj = getXmpColorSpaceObject();
            if (obj != null)
                return obj;

            if (Math.Abs(m_gamma - 1.0f) < Eps && !m_chromaticitiesFound)
            {
                if ((m_colorType & PngColorType.Rgb) == 0)
                {
                    return PdfNameImpl.CreateFromName("DeviceGray");
                }
                else
                {
                    return PdfNameImpl.CreateFromName("DeviceRGB");
                }
            }
            else
            {
                if ((m_colorType & PngColorType.Rgb) == 0)
                {
                    return getCalGrayColorSpaceArray();
                }
                else
                {
                    return getCalRGBColorSpaceArray();
                }
            }
        }

        /// <summary>
        /// Even on the calibrated path, a default gamma still returns DeviceGray. The CalGray white
        /// point is always [1 1 1].
        /// </summary>
        private PdfObjectImpl getCalGrayColorSpaceArray()
        {
            PdfArrayImpl array = new PdfArrayImpl();
            PdfDictionaryImpl dic = new PdfDictionaryImpl();
            bool defaultGamma = Math.Abs(m_gamma - 1.0f) < Eps;
            if (defaultGamma)
                return PdfNameImpl.CreateFromName("DeviceGray");

            PdfArrayImpl wp = new PdfArrayImpl();
            wp.AddNumber(1);
            wp.AddNumber(1);
            wp.AddNumber(1);

            dic.AddReal(KnownNames.Gamma, m_gamma);
            dic.Add(KnownNames.WhitePoint, wp);

            array.AddName("CalGray");
            array.Add(dic);

            return array;
        }

        /// <summary>
        /// The gamma array is added only when gamma differs from 1.0. The Matrix and computed white
        /// point appear only when chromaticities are known; otherwise the white point is [1 1 1].
        /// </summary>
        private PdfObjectImpl getCalRGBColorSpaceArray()
        {
            PdfArrayImpl array = new PdfArrayImpl();
            PdfDictionaryImpl dic = new PdfDictionaryImpl();
            bool defaultGamma = Math.Abs(m_gamma - 1.0f) < Eps;
            if (!defaultGamma)
            {
                PdfArrayImpl g = new PdfArrayImpl();
                g.AddReal(m_gamma);
                g.AddReal(m_gamma);
                g.AddReal(m_gamma);

                dic.Add(KnownNames.Gamma, g);
            }

            PdfArrayImpl wp = new PdfArrayImpl();
            if (m_chromaticitiesFound)
            {
                // z is the shared denominator of a Cramer's rule solve for the luminance of each
                // primary, chosen so the three primaries add up to the white point.
                float z = m_whitePointY * ((m_greenX - m_blueX) * m_redY - (m_redX - m_blueX) * m_greenY +
                    (m_redX - m_greenX) * m_blueY);

                // Despite their letters, xa, xb and xc hold the luminance Y of red, green and
                // blue. ya, yb and yc hold X from x/y*Y, and za, zb and zc hold Z from
                // (1-x-y)/y*Y, written here as Y*((1-x)/y - 1).
                float xa = m_redY * ((m_greenX - m_blueX) * m_whitePointY - (m_whitePointX - m_blueX) * m_greenY +
                    (m_whitePointX - m_greenX) * m_blueY) / z;
                float ya = m_redX * xa / m_redY;
                float za = xa * ((1.0f - m_redX) / m_redY - 1.0f);

                float xb = -m_greenY * ((m_redX - m_blueX) * m_whitePointY - (m_whitePointX - m_blueX) * m_redY +
                    (m_whitePointX - m_redX) * m_blueY) / z;
                float yb = m_greenX * xb / m_greenY;
                float zb = xb * ((1.0f - m_greenX) / m_greenY - 1.0f);

                float xc = m_blueY * ((m_redX - m_greenX) * m_whitePointY - (m_whitePointX - m_greenX) * m_redY +
                    (m_whitePointX - m_redX) * m_greenY) / z;
                float yc = xc * m_blueX / m_blueY;
                float zc = xc * ((1.0f - m_blueX) / m_blueY - 1.0f);

                // The white point's X and Z are the sums of the primaries' X and Z. Its Y is
                // written as 1.0, the luminance the solve normalizes to.
                float x = ya + yb + yc;
                float z2 = za + zb + zc;

                wp.AddReal(x);
                wp.AddReal(1.0);
                wp.AddReal(z2);

                // Written as the X, Y, Z of red, then green, then blue, which is why the y-named
                // value comes first in each triple.
                PdfArrayImpl m = new PdfArrayImpl();
                m.AddReal(ya);
                m.AddReal(xa);
                m.AddReal(za);
                m.AddReal(yb);
                m.AddReal(xb);
                m.AddReal(zb);
                m.AddReal(yc);
                m.AddReal(xc);
                m.AddReal(zc);

                dic.Add("Matrix", m);
            }
            else
            {
                wp.AddNumber(1);
                wp.AddNumber(1);
                wp.AddNumber(1);
            }

            dic.Add(KnownNames.WhitePoint, wp);

            array.AddName("CalRGB");
            array.Add(dic);

            return array;
        }

        /// <summary>
        /// Scans palette alphas. Entries of 0 are counted, and the index of the last one is kept.
        /// Any value other than 0 or 255 marks partial transparency and stops the scan. For
        /// example, alphas [255, 0, 255] give one transparent entry at index 1 and MaskColor [1 1];
        /// [0, 0, 255] give two, which needs a 1-bit mask.
        /// </summary>
        private void processTransparencyPalette()
        {
            int transparentPixels = 0;
            int lastPixelIndex = 0;
            m_haveSemiTransparentColors = false;

            if (m_transparencyPalette != null)
            {
                for (int i = 0; i < m_transparencyPalette.Length; ++i)
                {
                    int p = m_transparencyPalette[i] & 0xFF;
                    if (p == 0)
                    {
                        ++transparentPixels;
                        lastPixelIndex = i;
                    }

                    if (p != 0 && p != 0xFF)
                    {
                        m_haveSemiTransparentColors = true;
                        break;
                    }
                }
            }

            // color type grayscale_alpha and all color types
            // with alpha channel will have m_transparentPalette = null
            if ((m_colorType & PngColorType.GrayscaleAndAlpha) != 0)
                m_haveSemiTransparentColors = true;

            m_needsMaskImage = !m_haveSemiTransparentColors
                && (transparentPixels > 1 || m_transparentRed >= 0);

            // Exactly one fully transparent palette entry can be expressed as an index-range
            // colour key, so no decoding or mask image is needed.
            if (!m_haveSemiTransparentColors && !m_needsMaskImage && transparentPixels == 1)
            {
                PdfArrayImpl colorMask = new PdfArrayImpl();
                colorMask.AddNumber(lastPixelIndex);
                colorMask.AddNumber(lastPixelIndex);
                ActiveFrame.Image.MaskColor = colorMask;
            }
        }

        /// <summary>
        /// The channel count is set first because the mask callbacks use it while decoding. The
        /// mask buffer must exist before decodeImageBytes starts calling back.
        /// </summary>
        private void decodeDataIfNeeded(Stream packedData)
        {
            m_inputChannelCount = getComponentCount();

            if (!needDecodeImageBytes())
                return;

            prepareMaskBytes();
            int bytesPerPixel = getBytesPerPixel();
            decodeImageBytes(packedData, bytesPerPixel);
        }

        /// <summary>
        /// Decoding is needed for Adam7 interlacing, 16-bit samples, any alpha or partial palette
        /// transparency, or a 1-bit mask. Otherwise the IDAT stream goes into the PDF unchanged.
        /// </summary>
        private bool needDecodeImageBytes()
        {
            return !(m_interlaceMethod != PngInterlacingScheme.Adam7
                && ActiveFrame.Image.BitsPerComponent != 16
                && !m_haveSemiTransparentColors)
                || m_needsMaskImage;
        }

        /// <summary>
        /// Samples per pixel; an indexed pixel is one sample. Unknown colour types give 0.
        /// </summary>
        private int getComponentCount()
        {
            switch (m_colorType)
            {
                case PngColorType.Grayscale:
                case PngColorType.Indexed:
                    return 1;
                case PngColorType.Rgb:
                    return 3;
                case PngColorType.GrayscaleAndAlpha:
                    return 2;
                case PngColorType.RgbAndAlpha:
                    return 4;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Bytes per pixel: 16-bit samples double the size, so 16-bit RGB gives 6. Indexed is
        /// always 1, and the default case covers grayscale.
        /// </summary>
        private int getBytesPerPixel()
        {
            int bytesPerSample = 1;
            if (ActiveFrame.Image.BitsPerComponent == 16)
                bytesPerSample = 2;

            switch (m_colorType)
            {
                case PngColorType.Rgb:
                    return bytesPerSample * 3;
                case PngColorType.Indexed:
                    return 1;
                case PngColorType.GrayscaleAndAlpha:
                    return bytesPerSample * 2;
                case PngColorType.RgbAndAlpha:
                    return bytesPerSample * 4;
                default:
                    return bytesPerSample;
            }
        }

        /// <summary>
        /// Inflates the IDAT data into a temporary stream and rewinds it for reading. The decoder
        /// writes pixel bytes to m_imageBytes and hands unpacked rows to setMaskBytes.
        /// </summary>
        private void decodeImageBytes(Stream packedData, int bytesPerPixel)
        {
            Stream dataStream = m_document.CreateStream(0);
            FlateCodec.Decode(packedData, dataStream);
            dataStream.Seek(0, SeekOrigin.Begin);

            PngImageDecoder decoder = new PngImageDecoder(m_inputChannelCount, ActiveFrame.Image.BitsPerComponent,
                bytesPerPixel, ActiveFrame.Image.Width);

            m_imageBytes = m_document.CreateStream(0);
            decoder.Decode(dataStream, m_imageBytes, m_colorType,
                setMaskBytes, m_interlaceMethod,
                ActiveFrame.Image.Width, ActiveFrame.Image.Height);
        }

        /// <summary>
        /// An 8-bit soft mask needs one byte per pixel. A 1-bit mask pads each row to whole bytes,
        /// so a 10×3 image needs ((10 + 7) / 8) * 3 = 6 bytes. Longs keep the product from
        /// overflowing before the int.MaxValue check.
        /// </summary>
        private void prepareMaskBytes()
        {
            long width = ActiveFrame.Image.Width;
            long height = ActiveFrame.Image.Height;
            long size;
            if (m_haveSemiTransparentColors)
                size = width * height;
            else if (m_needsMaskImage)
                size = ((width + 7) / 8) * height;
            else
                return;

            if (width < 0 || height < 0 || size > int.MaxValue)
                throw new UnsupportedImageException("PNG image data is invalid.");

            m_maskImageBytes = new byte[size];
        }

        /// <summary>
        /// Decoder callback. It fills the mask for one row, starting at column offsetX and
        /// advancing by step columns per pixel, so interlaced passes land in the right places.
        /// </summary>
        private void setMaskBytes(int[] unpackedRow, int offsetX, int step, int y, int width, int bytesPerPixel)
        {
            if (m_haveSemiTransparentColors)
                setSTMaskBytes(unpackedRow, bytesPerPixel, offsetX, step, y, width);
            else if (m_needsMaskImage)
                setMaskBytes(unpackedRow, offsetX, step, y, width);
        }

        /// <summary>
        /// Writes one 8-bit alpha byte per pixel. For alpha colour types the alpha comes from the
        /// row samples; otherwise the image is indexed, and alpha comes from the tRNS palette.
        /// </summary>
        private void setSTMaskBytes(int[] unpackedRow, int bytesPerPixel, int offsetX, int step, int y, int width)
        {
            const int bitsPerComponent = 8;
            int imgWidth = ActiveFrame.Image.Width;
            int pixelOffset = offsetX;
            if ((m_colorType & PngColorType.GrayscaleAndAlpha) != 0)
            {
                // reduce bit depth from 16 to 8 for grayscale images, because 
                //  a) there is no grayscale+alpha color space in PDF
                //  b) we will throw the alpha channel away anyway
                if (ActiveFrame.Image.BitsPerComponent == bitsPerComponent * 2)
                {
                    // Shifts the alpha sample right by 8 in place, so 0xABCD becomes 0xAB and fits
                    // the 8-bit mask.
                    for (int w = 0; w < width; w++)
                    {
                        int index = w * m_inputChannelCount + bytesPerPixel;
                        unpackedRow[index] = Utils.UShiftRight(unpackedRow[index], bitsPerComponent);
                    }
                }

                for (int w = 0; w < width; w++)
                {
                    PngUtils.SetPixel(m_maskImageBytes, unpackedRow,
                        m_inputChannelCount * w + bytesPerPixel, 1,
                        pixelOffset, y, bitsPerComponent, imgWidth);

                    pixelOffset += step;
                }
            }
            else
            {
                int[] bytes = new int[1];
                for (int w = 0; w < width; w++)
                {
                    int c = unpackedRow[w];
                    // Indices past the end of the tRNS data are fully opaque.
                    if (c < m_transparencyPalette.Length)
                        bytes[0] = m_transparencyPalette[c];
                    else
                        bytes[0] = 255;

                    PngUtils.SetPixel(m_maskImageBytes, bytes, 0, 1, pixelOffset, y, bitsPerComponent, imgWidth);
                    pixelOffset += step;
                }
            }
        }

        /// <summary>
        /// Writes one bit per pixel: 1 where the pixel is transparent, 0 elsewhere. imgWidth here
        /// is the padded row length in bytes, not in pixels.
        /// </summary>
        private void setMaskBytes(int[] unpackedRow, int offsetX, int step, int y, int width)
        {
            const int bitsPerComponent = 1;
            int imgWidth = (ActiveFrame.Image.Width + 7) / 8;
            int[] bytes = new int[1];
            int pixelOffset = offsetX;

            if (m_colorType == PngColorType.Indexed)
            {
                for (int w = 0; w < width; w++)
                {
                    int c = unpackedRow[w];
                    // Only a palette alpha of exactly 0 counts as transparent; entries past the
                    // tRNS data stay opaque.
                    if (c < m_transparencyPalette.Length)
                    {
                        if (m_transparencyPalette[c] == 0)
                            bytes[0] = 1;
                        else
                            bytes[0] = 0;
                    }
                    else
                    {
                        bytes[0] = 0;
                    }

                    PngUtils.SetPixel(m_maskImageBytes, bytes, 0, 1, pixelOffset, y, bitsPerComponent, imgWidth);
                    pixelOffset += step;
                }
            }
            else if (m_colorType == PngColorType.Grayscale)
            {
                for (int w = 0; w < width; w++)
                {
                    int c = unpackedRow[w];
                    // For grayscale, m_transparentRed holds the transparent gray value read from
                    // tRNS.
                    if (c == m_transparentRed)
                        bytes[0] = 1;
                    else
                        bytes[0] = 0;

                    PngUtils.SetPixel(m_maskImageBytes, bytes, 0, 1, pixelOffset, y, bitsPerComponent, imgWidth);
                    pixelOffset += step;
                }
            }
            else if (m_colorType == PngColorType.Rgb)
            {
                for (int w = 0; w < width; w++)
                {
                    int r = m_inputChannelCount * w;
                    // A pixel is transparent only when all three samples match the 16-bit colour
                    // key.
                    if (unpackedRow[r] == m_transparentRed && unpackedRow[r + 1] == m_transparentGreen
                        && unpackedRow[r + 2] == m_transparentBlue)
                        bytes[0] = 1;
                    else
                        bytes[0] = 0;

                    PngUtils.SetPixel(m_maskImageBytes, bytes, 0, 1, pixelOffset, y, bitsPerComponent, imgWidth);
                    pixelOffset += step;
                }
            }
        }

        /// <summary>
        /// Decoded bytes go in uncompressed. Otherwise the original deflate data is embedded with
        /// FlateDecode, and the predictor parameters let the PDF reader undo the PNG row filtering
        /// itself.
        /// </summary>
        private void setImageData(Stream packedData)
        {
            if (m_imageBytes != null)
            {
                if (ActiveFrame.Image.BitsPerComponent == 16)
                    ActiveFrame.Image.BitsPerComponent = 8; // PNGs are big-endian, so the data is simply cut

                ActiveFrame.Image.DictionaryStream.SetStream(m_document, m_imageBytes, Filter.None);
            }
            else
            {
                ActiveFrame.Image.DictionaryStream.SetStream(m_document, packedData, Filter.FlateDecode);

                PdfDictionaryImpl parms = new PdfDictionaryImpl();
                parms.AddNumber(KnownNames.BitsPerComponent, ActiveFrame.Image.BitsPerComponent);
                parms.AddNumber(KnownNames.Predictor, 15);
                parms.AddNumber(KnownNames.Columns, ActiveFrame.Image.Width);

                int colors = 3;
                // Palette indices and gray samples are single components; only truecolour types
                // have three.
                if (m_colorType == PngColorType.Indexed || ((m_colorType & PngColorType.Rgb) == 0))
                    colors = 1;

                parms.AddNumber(KnownNames.Colors, colors);

                ActiveFrame.Image.DecodeParams = parms;
                ActiveFrame.Image.ComponentCount = colors;

                if (ActiveFrame.Image.BitsPerComponent == 16)
                    m_document.EnsureVersionIs(PdfVersion.Pdf15);
            }
        }

        /// <summary>
        /// Skipped when iCCP or attachPalette already set a colour space.
        /// </summary>
        private void setColorSpace()
        {
            if (ActiveFrame.Image.ColorSpace != null)
                return;

            PdfObjectImpl colorSpaceObject = getColorSpaceObject();

            // try to resolve in case this name object is alias for some array
            PdfArrayImpl array = m_document.GetArray(colorSpaceObject);
            if (array != null)
            {
                ActiveFrame.Image.ColorSpace = array;
            }
            else
            {
                PdfArrayImpl imageColorSpace = new PdfArrayImpl();
                imageColorSpace.Add(colorSpaceObject);
                ActiveFrame.Image.ColorSpace = imageColorSpace;
            }
        }

        /// <summary>
        /// Builds a separate registered image with the same size and one component: an 8-bit soft
        /// mask for partial transparency, or a 1-bit image turned into a mask with ConvertToMask.
        /// </summary>
        private void setMaskImage()
        {
            if (!m_haveSemiTransparentColors && !m_needsMaskImage)
                return;

            ImageImpl maskImage = new ImageImpl(m_document);
            maskImage.Register();
            maskImage.Width = ActiveFrame.Image.Width;
            maskImage.Height = ActiveFrame.Image.Height;

            maskImage.ComponentCount = 1;
            Stream stream = m_document.CreateStream(m_maskImageBytes);
            maskImage.DictionaryStream.SetStream(m_document, stream, Filter.None);

            if (m_haveSemiTransparentColors)
            {
                maskImage.BitsPerComponent = 8;
            }
            else if (m_needsMaskImage)
            {
                maskImage.BitsPerComponent = 1;
                maskImage.ConvertToMask();
            }

            maskImage.AddDefaultColorSpaceIfNeeded();
            ActiveFrame.Image.MaskImage = maskImage;
        }
    }
}
