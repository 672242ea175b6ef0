// Stand-in for the JPEG 2000 library's Jpeg2000Decoder (namespace BitMiracle.OpenJpeg.NET): reads
// the header, and on request all samples, of a JP2 file or a bare JPEG 2000 codestream. The work
// is handed on to Debian's libopenjp2 ("libopenjp2.so.7": opj_read_header, opj_decode) over the
// stream's bytes in memory.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace BitMiracle.OpenJpeg.NET
{
    public sealed partial class Jpeg2000Decoder : IDisposable
    {
        // The JP2 signature box, and the SOC and SIZ markers that start a codestream.
        private static readonly byte[] Jp2Signature = { 0x00, 0x00, 0x00, 0x0C, 0x6A, 0x50, 0x20, 0x20, 0x0D, 0x0A, 0x87, 0x0A };
        private static readonly byte[] CodestreamStart = { 0xFF, 0x4F, 0xFF, 0x51 };

        private readonly Stream m_input;

        private OpenJpegSession m_session;
        private IntPtr m_parameters;
        private IntPtr m_image;

        private bool m_foundValidHeader;
        private OPJ_CODEC_FORMAT m_codec = OPJ_CODEC_FORMAT.OPJ_CODEC_UNKNOWN;
        private OpenJpegNative.Image m_header;
        private OpenJpegNative.ImageComponent[] m_components;
        private OPJ_COLOR_SPACE m_colorSpace;

        /// <summary>
        /// A decoder of the data from the current position of <paramref name="stream"/> to its end.
        /// </summary>
        public Jpeg2000Decoder(Stream stream)
        {
            m_input = stream;
        }

        /// <summary>
        /// Whether <see cref="OpenAndReadHeader"/> found and read a JP2 or codestream header.
        /// </summary>
        public bool FoundValidHeader
        {
            get { return m_foundValidHeader; }
        }

        /// <summary>
        /// JP2 for a JP2 file, J2K for a bare codestream.
        /// </summary>
        public OPJ_CODEC_FORMAT Codec
        {
            get { return m_codec; }
        }

        public int Width
        {
            get { return (int)(m_header.x1 - m_header.x0); }
        }

        public int Height
        {
            get { return (int)(m_header.y1 - m_header.y0); }
        }

        public int ComponentCount
        {
            get { return (int)m_header.numcomps; }
        }

        /// <summary>
        /// The colour space of a JP2 file's colour specification box (unknown when the box gives
        /// none of the enumerated ones); unspecified for a codestream.
        /// </summary>
        public OPJ_COLOR_SPACE Colorspace
        {
            get { return m_colorSpace; }
        }

        /// <summary>
        /// Reads the header. When it is missing or broken, <see cref="FoundValidHeader"/> stays
        /// false, and with <paramref name="throwOnError"/> an <see cref="InvalidDataException"/>
        /// tells why.
        /// </summary>
        public void OpenAndReadHeader(bool throwOnError)
        {
            byte[] data;
            using (var copy = new MemoryStream())
            {
                m_input.CopyTo(copy);
                data = copy.ToArray();
            }

            if (startsWith(data, Jp2Signature))
                m_codec = OPJ_CODEC_FORMAT.OPJ_CODEC_JP2;
            else if (startsWith(data, CodestreamStart))
                m_codec = OPJ_CODEC_FORMAT.OPJ_CODEC_J2K;

            if (m_codec == OPJ_CODEC_FORMAT.OPJ_CODEC_UNKNOWN)
            {
                if (throwOnError)
                    throw new InvalidDataException("The data is neither a JP2 file nor a JPEG 2000 codestream.");

                return;
            }

            m_session = new OpenJpegSession(m_codec, data);
            m_parameters = Marshal.AllocHGlobal(OpenJpegNative.DecoderParametersSize);
            OpenJpegNative.opj_set_default_decoder_parameters(m_parameters);
            if (OpenJpegNative.opj_setup_decoder(m_session.Codec, m_parameters) == 0 ||
                OpenJpegNative.opj_read_header(m_session.Stream, m_session.Codec, out m_image) == 0)
            {
                if (throwOnError)
                    throw new InvalidDataException("Failed to read the JPEG 2000 header: " + m_session.Errors);

                return;
            }

            m_components = OpenJpegNative.GetComponents(m_image, out m_header);
            // libopenjp2 sets the colour space of a JP2 file's image only when decoding it.
            m_colorSpace = m_codec == OPJ_CODEC_FORMAT.OPJ_CODEC_JP2 ? readJp2ColorSpace(data) : (OPJ_COLOR_SPACE)m_header.color_space;
            m_foundValidHeader = true;
        }

        /// <summary>
        /// The bits per sample of the components. Components of different depths are reported
        /// through <paramref name="onError"/>, and the largest depth is returned.
        /// </summary>
        public int GetBitsPerComponent(Action<string> onError)
        {
            uint bits = 0;
            for (int i = 0; i < m_components.Length; i++)
            {
                if (i > 0 && m_components[i].prec != bits)
                    onError("The components of the JPEG 2000 image have different bit depths.");

                bits = Math.Max(bits, m_components[i].prec);
            }

            return (int)bits;
        }

        /// <summary>
        /// Decodes all samples, reading the header first if that was not done.
        /// </summary>
        public opj_image_t Decode()
        {
            if (m_session == null)
                OpenAndReadHeader(true);

            if (!m_foundValidHeader)
                throw new InvalidDataException("Failed to read the JPEG 2000 header: " + m_session.Errors);

            if (OpenJpegNative.opj_decode(m_session.Codec, m_session.Stream, m_image) == 0 ||
                OpenJpegNative.opj_end_decompress(m_session.Codec, m_session.Stream) == 0)
            {
                throw new InvalidDataException("Failed to decode the JPEG 2000 data: " + m_session.Errors);
            }

            m_components = OpenJpegNative.GetComponents(m_image, out m_header);
            m_colorSpace = (OPJ_COLOR_SPACE)m_header.color_space;

            var image = new opj_image_t
            {
                x0 = m_header.x0,
                y0 = m_header.y0,
                x1 = m_header.x1,
                y1 = m_header.y1,
                numcomps = m_header.numcomps,
                color_space = (OPJ_COLOR_SPACE)m_header.color_space,
                comps = new opj_image_comp_t[m_components.Length],
            };

            for (int i = 0; i < m_components.Length; i++)
            {
                OpenJpegNative.ImageComponent source = m_components[i];
                var component = new opj_image_comp_t
                {
                    dx = source.dx,
                    dy = source.dy,
                    w = source.w,
                    h = source.h,
                    x0 = source.x0,
                    y0 = source.y0,
                    prec = source.prec,
                    bpp = source.bpp,
                    sgnd = source.sgnd,
                    alpha = source.alpha,
                    data = new int[(long)source.w * source.h],
                };

                if (source.data != IntPtr.Zero)
                    Marshal.Copy(source.data, component.data, 0, component.data.Length);

                image.comps[i] = component;
            }

            return image;
        }

        public void Dispose()
        {
            if (m_image != IntPtr.Zero)
            {
                OpenJpegNative.opj_image_destroy(m_image);
                m_image = IntPtr.Zero;
            }

            if (m_session != null)
            {
                m_session.Dispose();
                m_session = null;
            }

            if (m_parameters != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(m_parameters);
                m_parameters = IntPtr.Zero;
            }
        }

        /// <summary>
        /// The colour space of the first colour specification box in the JP2 header box, by its
        /// enumerated colour space (16 sRGB, 17 greyscale, 18 sYCC, 24 e-sYCC, 12 CMYK).
        /// </summary>
        private static OPJ_COLOR_SPACE readJp2ColorSpace(byte[] data)
        {
            long headerStart, headerEnd;
            long colrStart, colrEnd;
            if (findBox(data, 0, data.Length, "jp2h", out headerStart, out headerEnd) &&
                findBox(data, headerStart, headerEnd, "colr", out colrStart, out colrEnd) &&
                colrEnd - colrStart >= 7 && data[colrStart] == 1)
            {
                uint enumcs = (uint)((data[colrStart + 3] << 24) | (data[colrStart + 4] << 16) | (data[colrStart + 5] << 8) | data[colrStart + 6]);
                switch (enumcs)
                {
                    case 16:
                        return OPJ_COLOR_SPACE.OPJ_CLRSPC_SRGB;
                    case 17:
                        return OPJ_COLOR_SPACE.OPJ_CLRSPC_GRAY;
                    case 18:
                        return OPJ_COLOR_SPACE.OPJ_CLRSPC_SYCC;
                    case 24:
                        return OPJ_COLOR_SPACE.OPJ_CLRSPC_EYCC;
                    case 12:
                        return OPJ_COLOR_SPACE.OPJ_CLRSPC_CMYK;
                }
            }

            return OPJ_COLOR_SPACE.OPJ_CLRSPC_UNKNOWN;
        }

        /// <summary>
        /// Finds the box of type <paramref name="type"/> among the boxes from
        /// <paramref name="start"/> to <paramref name="end"/>, giving the bounds of its contents.
        /// </summary>
        private static bool findBox(byte[] data, long start, long end, string type, out long contentStart, out long contentEnd)
        {
            long position = start;
            while (position + 8 <= end)
            {
                long length = (uint)((data[position] << 24) | (data[position + 1] << 16) | (data[position + 2] << 8) | data[position + 3]);
                int headerLength = 8;
                if (length == 1 && position + 16 <= end)
                {
                    length = 0;
                    for (int i = 8; i < 16; i++)
                        length = (length << 8) | data[position + i];

                    headerLength = 16;
                }
                else if (length == 0)
                {
                    length = end - position;
                }

                if (length < headerLength || position + length > end)
                    break;

                bool found = true;
                for (int i = 0; i < 4; i++)
                    found &= data[position + 4 + i] == type[i];

                if (found)
                {
                    contentStart = position + headerLength;
                    contentEnd = position + length;
                    return true;
                }

                position += length;
            }

            contentStart = contentEnd = 0;
            return false;
        }

        private static bool startsWith(byte[] data, byte[] prefix)
        {
            if (data.Length < prefix.Length)
                return false;

            for (int i = 0; i < prefix.Length; i++)
            {
                if (data[i] != prefix[i])
                    return false;
            }

            return true;
        }
    }
}
