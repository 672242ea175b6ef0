// Stand-in for the JPEG library's jpeg_decompress_struct (namespace BitMiracle.LibJpeg.Classic):
// decompresses a JPEG datastream read from a stream, row by row. The header (frame, JFIF and
// Adobe markers, tables-only datastreams) is read here in managed code; the image itself is
// decompressed by Debian's libturbojpeg0 ("libturbojpeg.so.0": tjDecompress2) to greyscale, RGB
// or CMYK samples.
using System;
using System.IO;

namespace BitMiracle.LibJpeg.Classic
{
    /// <summary>
    /// What <see cref="jpeg_decompress_struct.jpeg_read_header"/> saw of the markers.
    /// </summary>
    public partial class jpeg_marker_reader
    {
        internal bool m_sawSOI;
        internal bool m_sawSOF;

        public bool SawSOI()
        {
            return m_sawSOI;
        }

        public bool SawSOF()
        {
            return m_sawSOF;
        }
    }

    public partial class jpeg_decompress_struct
    {
        private readonly jpeg_error_mgr m_err;

        private Stream m_source;
        private byte[] m_data;
        private bool m_sawJfif;
        private bool m_sawAdobe;
        private int m_adobeTransform;
        private byte[] m_componentIds;

        private byte[] m_pixels;
        private int m_rowBytes;

        /// <summary>
        /// The markers seen by <see cref="jpeg_read_header"/>.
        /// </summary>
        public jpeg_marker_reader m_marker = new jpeg_marker_reader();

        /// <summary>
        /// 1 once <see cref="jpeg_read_header"/> reached the first scan, 0 before.
        /// </summary>
        public int m_input_scan_number;

        public jpeg_decompress_struct(jpeg_error_mgr errorManager)
        {
            m_err = errorManager;
            Density_unit = DensityUnit.Unknown;
            X_density = 1;
            Y_density = 1;
            Desired_number_of_colors = 256;
        }

        public int Image_width { get; private set; }

        public int Image_height { get; private set; }

        public int Num_components { get; private set; }

        /// <summary>
        /// The colour space of the JPEG data, judged from the markers as libjpeg does.
        /// </summary>
        public J_COLOR_SPACE Jpeg_color_space { get; private set; }

        /// <summary>
        /// The colour space to decompress to: greyscale, RGB or CMYK. Set by
        /// <see cref="jpeg_read_header"/> to the natural one of the data; may be changed before
        /// <see cref="jpeg_start_decompress"/> (e.g. RGB data to greyscale).
        /// </summary>
        public J_COLOR_SPACE Out_color_space { get; set; }

        /// <summary>
        /// Colour quantization to a palette; not supported, must stay false.
        /// </summary>
        public bool Quantize_colors { get; set; }

        public int Desired_number_of_colors { get; set; }

        /// <summary>
        /// Always 0, as colours are never quantized.
        /// </summary>
        public int Actual_number_of_colors
        {
            get { return 0; }
        }

        /// <summary>
        /// Always null, as colours are never quantized.
        /// </summary>
        public byte[][] Colormap
        {
            get { return null; }
        }

        public DensityUnit Density_unit { get; private set; }

        public short X_density { get; private set; }

        public short Y_density { get; private set; }

        public int Output_width { get; private set; }

        public int Output_height { get; private set; }

        public int Out_color_components { get; private set; }

        public int Output_components { get; private set; }

        /// <summary>
        /// The number of rows <see cref="jpeg_read_scanlines"/> has returned.
        /// </summary>
        public int Output_scanline { get; private set; }

        /// <summary>
        /// Reads the data from the current position of <paramref name="infile"/>.
        /// </summary>
        public void jpeg_stdio_src(Stream infile)
        {
            m_source = infile;
        }

        /// <summary>
        /// Reads the markers up to the first scan. A datastream of tables only ends at EOI: that
        /// is an error if <paramref name="require_image"/> is set.
        /// </summary>
        public ReadResult jpeg_read_header(bool require_image)
        {
            // Unlike the library, which pulls data through its source manager as it needs it, this
            // stub reads the whole rest of the stream into memory before parsing any marker, and
            // hands that whole buffer, including anything after the image, to libturbojpeg.
            using (var copy = new MemoryStream())
            {
                m_source.CopyTo(copy);
                m_data = copy.ToArray();
            }

            ReadResult result = readMarkers(require_image);
            if (result == ReadResult.JPEG_HEADER_OK)
            {
                Jpeg_color_space = guessColorSpace();
                switch (Jpeg_color_space)
                {
                    case J_COLOR_SPACE.JCS_GRAYSCALE:
                        Out_color_space = J_COLOR_SPACE.JCS_GRAYSCALE;
                        break;

                    case J_COLOR_SPACE.JCS_RGB:
                    case J_COLOR_SPACE.JCS_YCbCr:
                        Out_color_space = J_COLOR_SPACE.JCS_RGB;
                        break;

                    case J_COLOR_SPACE.JCS_CMYK:
                    case J_COLOR_SPACE.JCS_YCCK:
                        Out_color_space = J_COLOR_SPACE.JCS_CMYK;
                        break;

                    default:
                        Out_color_space = J_COLOR_SPACE.JCS_UNKNOWN;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Sets the Output_* sizes for the current <see cref="Out_color_space"/>.
        /// </summary>
        public void jpeg_calc_output_dimensions()
        {
            // In this stub the output size always equals the image size; the library can scale the
            // output down.
            Output_width = Image_width;
            Output_height = Image_height;

            switch (Out_color_space)
            {
                case J_COLOR_SPACE.JCS_GRAYSCALE:
                    Out_color_components = 1;
                    break;

                case J_COLOR_SPACE.JCS_RGB:
                    Out_color_components = 3;
                    break;

                case J_COLOR_SPACE.JCS_CMYK:
                    Out_color_components = 4;
                    break;

                default:
                    Out_color_components = Num_components;
                    break;
            }

            Output_components = Quantize_colors ? 1 : Out_color_components;
        }

        /// <summary>
        /// Decompresses the image; the rows are then taken with <see cref="jpeg_read_scanlines"/>.
        /// </summary>
        public bool jpeg_start_decompress()
        {
            jpeg_calc_output_dimensions();

            int pixelFormat;
            switch (Out_color_space)
            {
                case J_COLOR_SPACE.JCS_GRAYSCALE:
                    pixelFormat = TurboJpegNative.TJPF_GRAY;
                    break;

                case J_COLOR_SPACE.JCS_RGB:
                    pixelFormat = TurboJpegNative.TJPF_RGB;
                    break;

                case J_COLOR_SPACE.JCS_CMYK:
                    pixelFormat = TurboJpegNative.TJPF_CMYK;
                    break;

                // This stub makes only greyscale, RGB and CMYK output. The library can also give
                // YCbCr or YCCK samples when asked for the data's own colour space; this stub
                // refuses them.
                default:
                    m_err.Fail("The data cannot be turned into the colour space asked");
                    return false;
            }

            if (Quantize_colors)
                m_err.Fail("Reducing the colours to a palette is not done here");

            m_rowBytes = Output_width * Output_components;
            m_pixels = new byte[(long)m_rowBytes * Output_height];
            Output_scanline = 0;

            IntPtr handle = TurboJpegNative.tjInitDecompress();
            try
            {
                // Unlike the library, which decodes as jpeg_read_scanlines asks for rows, this
                // stub decompresses the whole image in this one call. jpeg_read_scanlines then
                // only copies rows out of m_pixels. A libturbojpeg warning is reported through
                // Warn, and the decoded rows are still used.
                int rc = TurboJpegNative.tjDecompress2(handle, m_data, (UIntPtr)(ulong)m_data.Length, m_pixels,
                    Output_width, m_rowBytes, Output_height, pixelFormat, 0);
                if (rc != 0)
                {
                    if (TurboJpegNative.tjGetErrorCode(handle) == TurboJpegNative.TJERR_WARNING)
                        m_err.Warn(TurboJpegNative.GetError(handle));
                    else
                        m_err.Fail(TurboJpegNative.GetError(handle));
                }
            }
            finally
            {
                TurboJpegNative.tjDestroy(handle);
            }

            return true;
        }

        /// <summary>
        /// Copies up to <paramref name="max_lines"/> next rows into <paramref name="scanlines"/>;
        /// returns how many.
        /// </summary>
        public int jpeg_read_scanlines(byte[][] scanlines, int max_lines)
        {
            int count = Math.Min(max_lines, Output_height - Output_scanline);
            for (int i = 0; i < count; i++)
            {
                Buffer.BlockCopy(m_pixels, (int)((long)Output_scanline * m_rowBytes), scanlines[i], 0, m_rowBytes);
                Output_scanline++;
            }

            return count;
        }

        public bool jpeg_finish_decompress()
        {
            // Unlike the library, this stub only drops the decoded rows here; it reads no more of
            // the datastream and does not check for the end-of-image marker.
            m_pixels = null;
            return true;
        }

        private ReadResult readMarkers(bool requireImage)
        {
            byte[] d = m_data;
            if (d.Length < 2 || d[0] != 0xFF || d[1] != (byte)JPEG_MARKER.SOI)
                m_err.Fail("The data does not start with a JPEG start-of-image marker");

            m_marker.m_sawSOI = true;
            int pos = 2;
            while (true)
            {
                // Stray bytes that are not 0xFF between segments are skipped silently; libjpeg
                // warns about such extraneous data.
                while (pos < d.Length && d[pos] != 0xFF)
                    pos++;

                while (pos < d.Length && d[pos] == 0xFF)
                    pos++;

                if (pos >= d.Length)
                    m_err.Fail("The JPEG data ends too early");

                int marker = d[pos++];
                if (marker == (int)JPEG_MARKER.EOI)
                {
                    if (requireImage)
                        m_err.Fail("The JPEG data holds no frame");

                    return ReadResult.JPEG_HEADER_TABLES_ONLY;
                }

                // RSTn and TEM have no length
                if ((marker >= 0xD0 && marker <= 0xD7) || marker == 0x01)
                    continue;

                if (pos + 2 > d.Length)
                    m_err.Fail("The JPEG data ends too early");

                int length = (d[pos] << 8) | d[pos + 1];
                if (length < 2 || pos + length > d.Length)
                    m_err.Fail("A JPEG marker segment has a wrong length");

                int segment = pos + 2;
                int segmentLength = length - 2;
                switch ((JPEG_MARKER)marker)
                {
                    case JPEG_MARKER.SOF0:
                    case JPEG_MARKER.SOF1:
                    case JPEG_MARKER.SOF2:
                    case JPEG_MARKER.SOF3:
                    case JPEG_MARKER.SOF5:
                    case JPEG_MARKER.SOF6:
                    case JPEG_MARKER.SOF7:
                    case JPEG_MARKER.SOF9:
                    case JPEG_MARKER.SOF10:
                    case JPEG_MARKER.SOF11:
                    case JPEG_MARKER.SOF13:
                    case JPEG_MARKER.SOF14:
                    case JPEG_MARKER.SOF15:
                        readFrame(segment, segmentLength);
                        break;

                    case JPEG_MARKER.SOS:
                        if (!m_marker.m_sawSOF)
                            m_err.Fail("A JPEG scan comes before its frame header");

                        m_input_scan_number = 1;
                        return ReadResult.JPEG_HEADER_OK;

                    case JPEG_MARKER.APP0:
                        readJfif(segment, segmentLength);
                        break;

                    case JPEG_MARKER.APP14:
                        readAdobe(segment, segmentLength);
                        break;
                }

                pos += length;
            }
        }

        private void readFrame(int pos, int length)
        {
            byte[] d = m_data;
            if (m_marker.m_sawSOF)
                m_err.Fail("The JPEG data has a second frame header");

            if (length < 6)
                m_err.Fail("A JPEG marker segment has a wrong length");

            if (d[pos] != 8)
                m_err.Fail(string.Format("JPEG samples of {0} bits are not read here", d[pos]));

            Image_height = (d[pos + 1] << 8) | d[pos + 2];
            Image_width = (d[pos + 3] << 8) | d[pos + 4];
            Num_components = d[pos + 5];
            if (Image_width <= 0 || Image_height <= 0 || Num_components <= 0 || length < 6 + 3 * Num_components)
                m_err.Fail("The image size or its number of components is zero");

            m_componentIds = new byte[Num_components];
            for (int i = 0; i < Num_components; i++)
                m_componentIds[i] = d[pos + 6 + 3 * i];

            m_marker.m_sawSOF = true;
        }

        private void readJfif(int pos, int length)
        {
            byte[] d = m_data;
            if (length < 14 || d[pos] != 'J' || d[pos + 1] != 'F' || d[pos + 2] != 'I' || d[pos + 3] != 'F' || d[pos + 4] != 0)
                return;

            m_sawJfif = true;
            Density_unit = (DensityUnit)d[pos + 7];
            X_density = (short)((d[pos + 8] << 8) | d[pos + 9]);
            Y_density = (short)((d[pos + 10] << 8) | d[pos + 11]);
        }

        private void readAdobe(int pos, int length)
        {
            byte[] d = m_data;
            if (length < 12 || d[pos] != 'A' || d[pos + 1] != 'd' || d[pos + 2] != 'o' || d[pos + 3] != 'b' || d[pos + 4] != 'e')
                return;

            m_sawAdobe = true;
            m_adobeTransform = d[pos + 11];
        }

        private J_COLOR_SPACE guessColorSpace()
        {
            switch (Num_components)
            {
                case 1:
                    return J_COLOR_SPACE.JCS_GRAYSCALE;

                case 3:
                    if (m_sawJfif)
                        return J_COLOR_SPACE.JCS_YCbCr;

                    if (m_sawAdobe)
                        return m_adobeTransform == 0 ? J_COLOR_SPACE.JCS_RGB : J_COLOR_SPACE.JCS_YCbCr;

                    if (m_componentIds[0] == 'R' && m_componentIds[1] == 'G' && m_componentIds[2] == 'B')
                        return J_COLOR_SPACE.JCS_RGB;

                    return J_COLOR_SPACE.JCS_YCbCr;

                case 4:
                    // An Adobe transform other than 2 (for example 1) gives CMYK here; libjpeg
                    // treats any transform but 0 as YCCK and warns.
                    if (m_sawAdobe && m_adobeTransform == 2)
                        return J_COLOR_SPACE.JCS_YCCK;

                    return J_COLOR_SPACE.JCS_CMYK;

                default:
                    return J_COLOR_SPACE.JCS_UNKNOWN;
            }
        }
    }
}
