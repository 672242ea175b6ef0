/*
 * Reads a JPEG file's header segments to fill in the active frame's image properties, then embeds
 * the whole source stream unchanged under the DCT filter. LoadFrame wraps the source stream as
 * big-endian, and processHeader checks the start marker before readMarkers walks the segments.
 * readMarkers hands each marker to a reader: APP0 supplies density, APP1 supplies Exif, APP2
 * collects ICC chunks in m_iccBytes, APP14 sets the inverted-mask flag and SOF supplies size and
 * precision. After the scan, usable Exif resolution replaces the APP0 DPI, and the ICC chunks are
 * joined into the image's color space.
 */
using System.IO;
using System.Text;

using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.Pdf.Internal.Images
{
    internal class JpegImage : ImageFramesImpl
    {
        private const byte APP0 = 0xe0;
        private const byte APP1 = 0xe1;
        private const byte APP2 = 0xe2;
        private const byte APP14 = 0xee;
        private const byte SOF0 = 0xc0;
        private const byte SOF1 = 0xc1;
        private const byte SOF2 = 0xc2;
        private const byte SOF3 = 0xc3;
        private const byte DHT = 0xc4;
        private const byte SOF5 = 0xc5;
        private const byte SOF6 = 0xc6;
        private const byte SOF7 = 0xc7;
        private const byte JPG = 0xc8;
        private const byte SOF9 = 0xc9;
        private const byte SOF10 = 0xca;
        private const byte SOF11 = 0xcb;
        private const byte DAC = 0xcc;
        private const byte SOF13 = 0xcd;
        private const byte SOF14 = 0xce;
        private const byte SOF15 = 0xcf;

        private static readonly byte[] FileMarker = new byte[] { 0xff, 0xd8 };
        private static readonly byte[] JfifID = new byte[] { 0x4a, 0x46, 0x49, 0x46, 0x00 };

        private JpegExifData m_exif;
        private byte[][] m_iccBytes;

        public JpegImage(IDocument doc)
            : base(doc)
        {
        }

        /// <summary>
        /// Only the first FileMarker.Length bytes are compared, so a longer buffer read from the
        /// start of a file can be passed.
        /// </summary>
        public static bool ProbeFileMarker(byte[] marker)
        {
            return Utils.ArePartiallyEqual(marker, FileMarker, FileMarker.Length);
        }

        public override void LoadFrame(int index)
        {
            if (index != 0)
                throw new System.ArgumentOutOfRangeException("index");

            BinaryStream stream = new BinaryStream(m_stream, BinaryStream.EndianMode.BigEndian);

            processHeader(stream);
            // processHeader has already called this, and a built profile clears m_iccBytes, so in
            // that case this second call does nothing.
            constructProfile();

            // Runs after the header is parsed, so the values read from the SOF and ICC segments
            // are already set on the image.
            ActiveFrame.Image.DecodeArray = ActiveFrame.Image.GetDefaultDecodeArray();
            ActiveFrame.Image.AddDefaultColorSpaceIfNeeded();

            // The image stream is the original file bytes, not a re-encoded copy.
            BytesWrapper wrapper = new BytesWrapper(m_stream);
            ActiveFrame.Image.DictionaryStream.SetStream(wrapper, Filter.DCTDecode);
        }

        protected override void constructFrames()
        {
        }

        /// <summary>
        /// The length field counts its own two bytes, so a size of 10 advances 8 more bytes. A
        /// truncated segment is swallowed here rather than thrown.
        /// </summary>
        private static void skipTag(BinaryStream stream)
        {
            try
            {
                ushort size;
                stream.ReadUShort(out size);

                int len = size - 2;

                if (len > 0)
                    stream.Position += len;
            }
            catch (EndOfStreamException)
            {
            }
        }

        /// <summary>
        /// Consumes bytes up to and including the next 0xFF, so the following byte is read as the
        /// marker type. Returns false at end of stream, which ends readMarkers.
        /// </summary>
        private static bool skipToNextMarker(BinaryStream stream)
        {
            byte[] buf = new byte[1];

            do
            {
                int bytesRead = stream.Read(buf, 0, 1);
                if (bytesRead < 1)
                    return false;
            }
            while (buf[0] != 0xff);

            return true;
        }

        /// <summary>
        /// Throws InvalidOperationException unless the stream starts with FF D8.
        /// </summary>
        private void processHeader(BinaryStream stream)
        {
            byte[] marker = new byte[FileMarker.Length];
            stream.Read(marker, 0, marker.Length);

            if (!ProbeFileMarker(marker))
                throw new System.InvalidOperationException();

            readMarkers(stream);
            integrateExif();
            constructProfile();
        }

        private void readMarkers(BinaryStream stream)
        {
            // Stays false only while the first marker after FF D8 is handled. An APP0 found there
            // is parsed, and any later APP0 is skipped.
            bool isFirst = false;

            while (true)
            {
                if (!skipToNextMarker(stream))
                    break;

                int type = stream.ReadByte();
                switch (type)
                {
                    case APP0:
                        if (!isFirst)
                            readAPP0(stream);
                        else
                            skipTag(stream);

                        break;
                    case APP1:
                        readExif(stream);
                        break;
                    case APP2:
                        readProfile(stream);
                        break;
                    case APP14:
                        readAdobeTags(stream);
                        break;
                    case SOF0:
                    case SOF1:
                    case SOF2:
                    case SOF9:
                    case SOF10:
                        // Only these frame types yield dimensions. The remaining SOF types and JPG
                        // reject the image outright.
                        readSOFTags(stream);
                        break;
                    case SOF3:
                    case SOF5:
                    case SOF6:
                    case SOF7:
                    case JPG:
                    case SOF11:
                    case SOF13:
                    case SOF14:
                    case SOF15:
                        throw new PdfException("Unsupported Jpeg image type.");
                    default:
                        // Every other marker, such as DHT, is stepped over by its length field.
                        skipTag(stream);
                        break;
                }

                isFirst = true;
            }
        }

        private void integrateExif()
        {
            if (m_exif != null)
            {
                // Runs after all markers are read, so nonzero Exif values replace any DPI taken
                // from APP0. For example, XResolution 300 with ResolutionUnit 2 gives DpiX 150.
                if (m_exif.XResolution != 0 && m_exif.ResolutionUnit != 0)
                    ActiveFrame.Image.DpiX = m_exif.XResolution / m_exif.ResolutionUnit;

                if (m_exif.YResolution != 0 && m_exif.ResolutionUnit != 0)
                    ActiveFrame.Image.DpiY = m_exif.YResolution / m_exif.ResolutionUnit;
            }
        }

        /// <summary>
        /// Every chunk slot must be filled, and a single missing chunk discards the whole profile.
        /// Each stored chunk still carries its 14-byte header, which is stripped while the payloads
        /// are joined in index order. For example, chunks of 1000 and 500 bytes give a 1472-byte
        /// profile.
        /// </summary>
        private void constructProfile()
        {
            if (m_iccBytes != null)
            {
                int length = 0;

                for (int i = 0; i < m_iccBytes.Length; i++)
                {
                    if (m_iccBytes[i] == null)
                    {
                        m_iccBytes = null;
                        return;
                    }

                    length += m_iccBytes[i].Length - 14;
                }

                byte[] bytes = new byte[length];

                length = 0;
                for (int i = 0; i < m_iccBytes.Length; i++)
                {
                    System.Buffer.BlockCopy(m_iccBytes[i], 14, bytes, length, m_iccBytes[i].Length - 14);
                    length += m_iccBytes[i].Length - 14;
                }

                var profile = new Colors.ColorProfileImpl(m_document, bytes);
                ActiveFrame.Image.ColorSpace = profile.GetColorSpaceObject();
                // Cleared so the profile is built at most once.
                m_iccBytes = null;
            }
        }

        /// <summary>
        /// Segments shorter than 16 bytes are ignored. Otherwise the identifier must match JfifID
        /// or the image is rejected. Unit 1 uses the densities directly as DPI, and unit 2
        /// multiplies them by 2.54, so 118 becomes 299.72. Any other unit leaves DPI unchanged.
        /// </summary>
        private void readAPP0(BinaryStream stream)
        {
            ushort size;
            stream.ReadUShort(out size);

            int len = size;

            if (len < 16)
                return;

            byte[] ident = new byte[JfifID.Length];

            int readBytes = stream.Read(ident, 0, ident.Length);

            // not enough bytes to read or this is not JFIF file
            if (readBytes != ident.Length || !Utils.ArePartiallyEqual(ident, JfifID, ident.Length))
                throw new PdfException("JPEG image data is invalid.");

            // Skips the two version bytes.
            stream.Position += 2;

            short resolutionUnit = (short)stream.ReadByte();
            stream.ReadUShort(out size);
            ushort xdensity = size;

            stream.ReadUShort(out size);
            ushort ydensity = size;

            if (resolutionUnit == 1)
            {
                ActiveFrame.Image.DpiX = xdensity;
                ActiveFrame.Image.DpiY = ydensity;
            }
            else if (resolutionUnit == 2)
            {
                ActiveFrame.Image.DpiX = xdensity * 2.54f;
                ActiveFrame.Image.DpiY = ydensity * 2.54f;
            }

            // The 7 covers version, unit and both densities. A minimal 16-byte segment therefore
            // skips its 2 final bytes here.
            stream.Position += len - 2 - ident.Length - 7;
        }

        /// <summary>
        /// The whole payload is read, and a short read throws. The parsed Exif is kept only if
        /// JpegExifData.IsUsable accepts it, so a later usable APP1 replaces an earlier one.
        /// </summary>
        private void readExif(BinaryStream stream)
        {
            ushort size;
            stream.ReadUShort(out size);

            int len = size;

            if (len < 2)
                return;

            byte[] data = new byte[len - 2];

            int readBytes = stream.Read(data, 0, len - 2);
            if (readBytes < len - 2)
                throw new PdfException("JPEG image data is invalid.");

            if (JpegExifData.IsUsable(data))
            {
                m_exif = new JpegExifData();
                m_exif.ReadFrom(data);
            }
        }

        /// <summary>
        /// A chunk is accepted only when the payload starts with "ICC_PROFILE" and byte 12 holds a
        /// 1-based sequence number within the total in byte 13. The array is sized from the first
        /// accepted chunk's total. A later chunk whose index exceeds that size is ignored, and a
        /// repeated index overwrites the earlier chunk.
        /// </summary>
        private void readProfile(BinaryStream stream)
        {
            ushort size;
            stream.ReadUShort(out size);

            int count = size - 2;
            if (count < 0)
                return;

            byte[] bytes = new byte[count];

            for (int i = 0; i < count; i++)
                bytes[i] = (byte)stream.ReadByte();

            // At least 14 bytes are needed to reach the sequence and total bytes.
            if (bytes.Length >= 14)
            {
                string profile = System.Text.Encoding.UTF8.GetString(bytes, 0, 11);
                if (profile == "ICC_PROFILE")
                {
                    int index = bytes[12] & 0xff;
                    int length = bytes[13] & 0xff;
                    if (index < 1 || index > length)
                        return;

                    if (m_iccBytes == null)
                        m_iccBytes = new byte[length][];

                    if (index > m_iccBytes.Length)
                        return;

                    m_iccBytes[index - 1] = bytes;
                }
            }
        }

        /// <summary>
        /// The payload is consumed in full. Only an identifier of "Adobe" in a payload of at least
        /// 12 bytes matters, and it turns on UseMaskInverted.
        /// </summary>
        private void readAdobeTags(BinaryStream stream)
        {
            ushort size;
            stream.ReadUShort(out size);

            int count = size - 2;
            if (count < 0)
                return;

            byte[] bytes = new byte[count];

            for (int i = 0; i < count; i++)
                bytes[i] = (byte)stream.ReadByte();

            if (bytes.Length >= 12)
            {
                string ident = Encoding.UTF8.GetString(bytes, 0, 5);
                if (ident == "Adobe")
                    ActiveFrame.Image.UseMaskInverted = true;
            }
        }

        /// <summary>
        /// Reads precision, then height before width, then the component count, in the order the
        /// frame header stores them. The rest of the segment is left for skipToNextMarker to pass
        /// over.
        /// </summary>
        private void readSOFTags(BinaryStream stream)
        {
            ushort size;
            stream.ReadUShort(out size);

            int bitsPerComponent = stream.ReadByte();
            // Any precision other than 8 bits per component is rejected.
            if (bitsPerComponent != 8)
                throw new PdfException("Unsupported Jpeg image type. Only 8 bit-per-channel images are supported.");

            ActiveFrame.Image.BitsPerComponent = bitsPerComponent;

            stream.ReadUShort(out size);
            ActiveFrame.Image.Height = size;

            stream.ReadUShort(out size);
            ActiveFrame.Image.Width = size;

            ActiveFrame.Image.ComponentCount = stream.ReadByte();
        }
    }
}
