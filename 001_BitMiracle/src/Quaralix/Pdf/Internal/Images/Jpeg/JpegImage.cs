/*
 * Reads a JPEG file into the document's image model and attaches its data as a DCTDecode stream. A
 * header pass walks the marker segments up to the first scan. The frame header gives bit depth,
 * size and component count, JFIF APP0 and EXIF APP1 give DPI, and APP2 ICC chunks or the EXIF
 * colorspace give the color space. LoadFrame then stores the original compressed bytes, unless the
 * EXIF orientation asks for a turn or mirror; in that case the pixels are decoded, rearranged and
 * encoded again.
 */
using System;
using System.IO;
using System.Text;

using BitMiracle.Quaralix.Pdf.Internal.Colors;
using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.Pdf.Internal.Images.Jpeg
{
    internal class JpegImage : ImageFramesImpl
    {
        // There's no official file format for JPEG but "\xFFxD8" is JPEG file marker.
        private static readonly byte[] FileMarker = { 0xFF, 0xD8 };

        // adobe jfif marker
        private static readonly byte[] JfifID = Encoding.UTF8.GetBytes("JFIF\0");

        private static readonly LogWrapper Log = new LogWrapper("JpegImage");

        /////////////////////////////////////////////////////////////////////////
        // markers
        // tags for relevent information
        private const byte APP0 = 0xE0;
        private const byte APP1 = 0xE1; // exif marker, used for digital camera tags
        private const byte APP2 = 0xE2; // icc profile marker
        private const byte APP14 = 0xEE; // adobe marker

        private const byte SOF0 = 0xC0; // start of frame0 marker, for huffman coding
        private const byte SOF1 = 0xC1;
        private const byte SOF2 = 0xC2;
        private const byte SOF3 = 0xC3;
        private const byte DHT = 0xC4; // define huffman tables marker
        private const byte SOF5 = 0xC5;
        private const byte SOF6 = 0xC6;
        private const byte SOF7 = 0xC7;
        private const byte JPG = 0xC8;
        private const byte SOF9 = 0xC9;
        private const byte SOF10 = 0xCA;
        private const byte SOF11 = 0xCB;
        private const byte DAC = 0xCC;
        private const byte SOF13 = 0xCD;
        private const byte SOF14 = 0xCE;
        private const byte SOF15 = 0xCF;

        private const byte SOI = 0xD8; // start of image marker
        private const byte EOI = 0xD9; // end of image marker
        private const byte SOS = 0xDA; // start of scan marker

        // exif data store, eventually stored as an attribute marker
        private JpegExifData m_exif;

        /// <summary>
        /// ICC profile chunks from APP2 segments, indexed by each chunk's 1-based sequence number
        /// minus one, each kept with its 14-byte header; null until the first chunk and cleared
        /// again by constructProfile.
        /// </summary>
        private byte[][] m_iccBytes;

        public JpegImage(IDocument doc)
            : base(doc)
        {
        }

        public static bool ProbeFileMarker(byte[] marker)
        {
            return Utils.ArePartiallyEqual(marker, FileMarker, FileMarker.Length);
        }

        public static long FindFileMarker(Stream imageData)
        {
            byte[] marker = new byte[FileMarker.Length];
            // Count of start offsets that leave room for both marker bytes, so a 10-byte stream
            // tests offsets 0 to 8; the first match wins, -1 means none.
            long stop = imageData.Length - FileMarker.Length + 1;

            for (long i = 0; i < stop; i++)
            {
                imageData.Position = i;

                imageData.Read(marker, 0, marker.Length);
                if (Utils.ArePartiallyEqual(marker, FileMarker, FileMarker.Length))
                    return i;
            }

            return -1;
        }

        public override void LoadFrame(int index)
        {
            if (index != 0)
                throw new ArgumentOutOfRangeException("index");

            using (BinaryStream rs = new BinaryStream(m_stream, BinaryStream.EndianMode.BigEndian))
            {
                // Header parsing must come first because it sets the size, component count, DPI
                // and color space that the following steps read.
                processHeader(rs);
            }

            ActiveFrame.Image.DecodeArray = ActiveFrame.Image.GetDefaultDecodeArray();
            ActiveFrame.Image.AddDefaultColorSpaceIfNeeded();

            Stream data = m_stream;
            // Without EXIF data the image counts as upright (1); values outside 2 to 8 also keep
            // the original bytes, which are stored without re-encoding.
            int orientation = m_exif != null ? m_exif.Orientation : 1;
            if (orientation > 1 && orientation <= 8)
                data = makeUpright(orientation);

            ActiveFrame.Image.DictionaryStream.SetStream(m_document, data, Filter.DCTDecode);
        }

        /// <summary>
        /// The image data decoded, turned and mirrored as the EXIF orientation says and encoded
        /// again, so that the image shows upright. Orientations 5 to 8 swap width and height.
        /// </summary>
        private Stream makeUpright(int orientation)
        {
            ImageImpl image = ActiveFrame.Image;
            int width = image.Width;
            int height = image.Height;
            int count = image.ComponentCount;
            // Rewinds so decoding starts at the SOI marker wherever header parsing left the
            // stream.
            m_stream.Position = 0;
            byte[] samples = ImageCodecs.DecodeSamples(m_document, image, m_stream, Filter.DCTDecode);

            // Orientation 2 mirrors columns, 3 mirrors both ways, 4 mirrors rows, and 5 to 8 swap
            // axes before mirroring. Example for 6 with a stored 4x2 image: the upright size is
            // 2x4, and upright pixel (0,0) takes sx = 0 and sy = 2 - 1 - 0 = 1, the stored
            // bottom-left pixel.
            bool transpose = orientation >= 5;
            bool mirrorX = orientation == 2 || orientation == 3 || orientation == 7 || orientation == 8;
            bool mirrorY = orientation == 3 || orientation == 4 || orientation == 6 || orientation == 7;
            int uprightWidth = transpose ? height : width;
            int uprightHeight = transpose ? width : height;
            // Same length as samples because only the pixel order changes; both hold count
            // interleaved 8-bit components per pixel.
            byte[] upright = new byte[samples.Length];
            for (int y = 0; y < uprightHeight; y++)
            {
                for (int x = 0; x < uprightWidth; x++)
                {
                    int sx = transpose ? y : x;
                    int sy = transpose ? x : y;
                    if (mirrorX)
                        sx = width - 1 - sx;

                    if (mirrorY)
                        sy = height - 1 - sy;

                    for (int c = 0; c < count; c++)
                        upright[(y * uprightWidth + x) * count + c] = samples[(sy * width + sx) * count + c];
                }
            }

            // Swapping axes also swaps width, height and DPI so they match the new pixel layout.
            if (transpose)
            {
                image.Width = uprightWidth;
                image.Height = uprightHeight;
                float dpiX = image.DpiX;
                image.DpiX = image.DpiY;
                image.DpiY = dpiX;
            }

            Stream encoded = ImageCodecs.EncodeJpeg(m_document, new ImageRaster(uprightWidth, uprightHeight, count, 8, upright), 95);
            encoded.Position = 0;
            return encoded;
        }

        protected override void constructFrames()
        {
        }

        private static void skipTag(BinaryStream stream)
        {
            // or we're at the end of the cover image file, skip to the end
            if (stream.Position + 2 >= stream.Length)
            {
                stream.Position = stream.Length;
                return;
            }

            ushort n;
            stream.ReadUShort(out n);
            // The length counts its own two bytes, so k payload bytes follow; a length of 16 skips
            // 14, and lengths of 2 or less move nothing.
            int k = n - 2;

            // if this isn't true we will end up going backwards in the file,
            // a bad thing, no progress either
            if (k > 0)
                stream.Position += k;
        }

        // This should only look for markers (ie 0xFxxx), but the tag at end of image is 0xDD which appears to be some
        // sort of debug tag and needs be skipped, a process this method will do if encountered.
        private static bool skipToNextMarker(BinaryStream stream)
        {
            byte[] bytes = new byte[1];

            while (true)
            {
                // if unable to read anything from the image cover, we have a problem.
                int n = stream.Read(bytes, 0, 1);
                if (n < 1)
                    return false;

                // Returns with the stream just past the 0xFF, so the next byte the caller reads is
                // the marker code.
                if (bytes[0] == 0xFF)
                {
                    // found the header
                    return true;
                }
            }
        }

        /// <summary>
        /// integrateExif applies the EXIF color space only when no ICC chunks were collected, and
        /// constructProfile, which runs after it, may then set the ICC color space and release the
        /// chunks.
        /// </summary>
        private void processHeader(BinaryStream stream)
        {
            byte[] marker = new byte[FileMarker.Length];
            stream.Read(marker, 0, marker.Length);

            if (!ProbeFileMarker(marker))
                throw new InvalidOperationException();

            readMarkers(stream);

            integrateExif();
            constructProfile();
        }

        /// <summary>
        /// Returns at SOS or EOI, or when no further 0xFF byte exists, so only segments before the
        /// first scan are read.
        /// </summary>
        private void readMarkers(BinaryStream stream)
        {
            bool hasAPP0 = false;

            while (true)
            {
                if (!skipToNextMarker(stream))
                    return;

                // read which marker we have just found
                int marker = stream.ReadByte();

                if (marker == APP0)
                {
                    // hasAPP0 turns true after the first marker of any kind, so only an APP0
                    // directly after SOI is parsed; later ones are skipped by length.
                    if (!hasAPP0)
                        readAPP0(stream);
                    else
                        skipTag(stream);
                }
                else if (marker == APP1)
                {
                    readExif(stream);
                }
                else if (marker == APP2)
                {
                    readProfile(stream);
                }
                else if (marker == APP14)
                {
                    readAdobeTags(stream);
                }
                else if (marker == SOF0 || marker == SOF1 || marker == SOF2 || marker == SOF9 || marker == SOF10)
                {
                    // Baseline, extended and progressive Huffman frames are accepted, as are
                    // sequential and progressive arithmetic frames; lossless, hierarchical and
                    // reserved types throw below.
                    readSOFTags(stream);
                }
                else if (
                    marker == SOF3 || marker == SOF5 || marker == SOF6 || marker == SOF7 || marker == JPG ||
                    marker == SOF11 || marker == SOF13 || marker == SOF14 || marker == SOF15)
                {
                    throw new UnsupportedImageException("Unsupported Jpeg image type.");
                }
                else if (marker == EOI || marker == SOS)
                {
                    return;
                }
                else
                {
                    // Other segments, such as quantization and Huffman tables, are skipped by
                    // their length.
                    skipTag(stream);
                }

                hasAPP0 = true;
            }
        }

        /// <summary>
        /// Runs after all markers, so a nonzero EXIF resolution overrides the JFIF DPI. DPI is the
        /// resolution divided by the unit factor: 300 with inches (factor 1) stays 300, and 28.35
        /// per centimeter (factor 0.39370078) gives about 72.
        /// </summary>
        private void integrateExif()
        {
            if (m_exif == null)
                return;

            if (m_exif.XResolution != 0 && m_exif.ResolutionUnit != 0)
            {
                ActiveFrame.Image.DpiX = m_exif.XResolution / m_exif.ResolutionUnit;
            }

            if (m_exif.YResolution != 0 && m_exif.ResolutionUnit != 0)
            {
                ActiveFrame.Image.DpiY = m_exif.YResolution / m_exif.ResolutionUnit;
            }

            // The EXIF colorspace only counts when no ICC chunks were found, and it then picks a
            // bundled sRGB or Adobe RGB (1998) profile.
            if (m_iccBytes == null && (m_exif.IsStandardRgb || m_exif.IsAdobeRgb))
            {
                Stream cs;
                if (m_exif.IsStandardRgb)
                    cs = m_document.CreateStream(Resources.sRGB_Color_Space_Profile);
                else
                    cs = m_document.CreateStream(Resources.AdobeRGB1998);

                ColorProfileImpl p = new ColorProfileImpl(m_document, cs);
                ActiveFrame.Image.ColorSpace = p.GetColorSpaceObject();
            }
        }

        /// <summary>
        /// Joins the chunks in sequence order after cutting each chunk's 14-byte header
        /// (ICC_PROFILE with its terminator, then sequence number and count); one missing chunk
        /// drops the whole profile. Chunks of 60014 and 1014 bytes give a 61000-byte profile.
        /// </summary>
        private void constructProfile()
        {
            if (m_iccBytes == null)
                return;

            int fullLength = 0;
            for (int i = 0; i < m_iccBytes.Length; i++)
            {
                if (m_iccBytes[i] == null)
                {
                    m_iccBytes = null;
                    return;
                }

                fullLength += (m_iccBytes[i].Length - 14);
            }

            byte[] buffer = new byte[fullLength];

            fullLength = 0;
            for (int i = 0; i < m_iccBytes.Length; i++)
            {
                Buffer.BlockCopy(m_iccBytes[i], 14, buffer, fullLength, m_iccBytes[i].Length - 14);
                fullLength += (m_iccBytes[i].Length - 14);
            }

            var iccStream = m_document.CreateStream(buffer);

            ColorProfileImpl profile = new ColorProfileImpl(m_document, iccStream);
            // A profile whose component count differs from the image's, such as a CMYK profile on
            // a three-component image, is logged and ignored.
            if (profile.ComponentCount == ActiveFrame.Image.ComponentCount)
                ActiveFrame.Image.ColorSpace = profile.GetColorSpaceObject();
            else
                Log.Warn("Component count of JPEG image and its color profile mismatch. Ignoring the color profile");

            m_iccBytes = null;
        }

        /// <summary>
        /// JFIF payload after the length: JFIF plus a zero byte (5), version (2), units (1), X and
        /// Y density (2 each). Units 2 are dots per centimeter, so 118 becomes 299.72 DPI; units 0
        /// leave DPI unchanged. The final skip passes the rest, 16 - 2 - 5 - 7 = 2 bytes for a
        /// 16-byte segment.
        /// </summary>
        private void readAPP0(BinaryStream stream)
        {
            ushort n;
            stream.ReadUShort(out n);
            int length = n;
            // A full JFIF APP0 is 16 bytes counting the length field; shorter ones are not parsed.
            if (length < 16)
                return;

            byte[] jfif = new byte[JfifID.Length];
            int bytesRead = stream.Read(jfif, 0, jfif.Length);
            if (bytesRead != jfif.Length || !Utils.ArePartiallyEqual(jfif, JfifID, jfif.Length))
                throw new UnsupportedImageException("JPEG image data is invalid.");

            // Skip version
            stream.Position += 2;

            int units = stream.ReadByte();

            stream.ReadUShort(out n);
            int xdpi = n;
            stream.ReadUShort(out n);
            int ydpi = n;

            switch (units)
            {
                case 1: // dots per inch
                    ActiveFrame.Image.DpiX = xdpi;
                    ActiveFrame.Image.DpiY = ydpi;
                    break;

                case 2: // dots per cm
                    ActiveFrame.Image.DpiX = xdpi * 2.54f;
                    ActiveFrame.Image.DpiY = ydpi * 2.54f;
                    break;
            }

            // Done that. Skip what's remaining.
            stream.Position += length - 2 - jfif.Length - 7;
        }

        /// <summary>
        /// Reads the APP1 payload (the length minus its 2 length bytes) and throws on a short read;
        /// each payload starting with Exif replaces earlier EXIF data.
        /// </summary>
        private void readExif(BinaryStream stream)
        {
            ushort n;
            stream.ReadUShort(out n);

            int length = n;
            if (length < 2)
                return;

            byte[] bytes = new byte[length - 2];
            int readed = stream.Read(bytes, 0, length - 2);
            if (readed < length - 2)
            {
                throw new UnsupportedImageException("JPEG image data is invalid.");
            }

            if (JpegExifData.IsUsable(bytes))
            {
                m_exif = new JpegExifData();
                m_exif.ReadFrom(bytes);
            }
        }

        /// <summary>
        /// Chunk layout: ICC_PROFILE at 0, the 1-based sequence number at byte 12 and the chunk
        /// count at byte 13. The first chunk seen fixes the array size; a number above it is
        /// dropped, and a repeated number overwrites.
        /// </summary>
        private void readProfile(BinaryStream stream)
        {
            ushort n;
            stream.ReadUShort(out n);
            int length = n - 2;
            if (length < 0)
                return;

            byte[] icc = new byte[length];
            stream.Read(icc, 0, length);
            if (icc.Length < 14)
                return;

            string magickNumber = Encoding.UTF8.GetString(icc, 0, 11);
            if (magickNumber != "ICC_PROFILE")
                return;

            int number = icc[12] & 0xff;
            if (number <= 0)
                return;

            int count = icc[13] & 0xff;
            if (count <= 0)
                return;

            if (m_iccBytes == null)
                m_iccBytes = new byte[count][];

            if (number > m_iccBytes.Length)
                return;

            m_iccBytes[number - 1] = icc;
        }

        /// <summary>
        /// Only a payload of at least 12 bytes starting with Adobe sets UseMaskInverted; nothing
        /// else in it is read.
        /// </summary>
        private void readAdobeTags(BinaryStream stream)
        {
            ushort n;
            stream.ReadUShort(out n);
            int length = n - 2;
            if (length < 0)
                return;

            byte[] adobe = new byte[length];
            stream.Read(adobe, 0, length);
            if (adobe.Length >= 12)
            {
                string id = Encoding.UTF8.GetString(adobe, 0, 5);

                if (id == "Adobe")
                    ActiveFrame.Image.UseMaskInverted = true;
            }
        }

        /// <summary>
        /// SOF layout after the length is precision (1), height (2), width (2) and component count
        /// (1); the per-component entries after it are left for the next scan for 0xFF to pass.
        /// </summary>
        private void readSOFTags(BinaryStream stream)
        {
            ushort n;
            stream.ReadUShort(out n);

            int b = stream.ReadByte();
            if (b != 8)
                throw new UnsupportedImageException("Unsupported Jpeg image type. Only 8 bit-per-channel images are supported.");

            ActiveFrame.Image.BitsPerComponent = b;

            stream.ReadUShort(out n);
            ActiveFrame.Image.Height = n;

            stream.ReadUShort(out n);
            ActiveFrame.Image.Width = n;

            ActiveFrame.Image.ComponentCount = stream.ReadByte();
        }
    }
}
