// Stand-in for the JPEG library's jpeg_compress_struct (namespace BitMiracle.LibJpeg.Classic):
// compresses greyscale, RGB or CMYK rows into a baseline JPEG written to a
// jpeg_destination_mgr. The rows are gathered here; Debian's libturbojpeg0 ("libturbojpeg.so.0":
// tjCompress2) compresses them at jpeg_finish_compress. As libjpeg does by default, RGB is stored
// as YCbCr with 2x2 chroma subsampling and greyscale as one component; CMYK is stored as YCCK
// with an Adobe marker (transform 2) since TurboJPEG writes no plain CMYK, which decodes back to
// the same CMYK values.
using System;

namespace BitMiracle.LibJpeg.Classic
{
    public partial class jpeg_compress_struct
    {
        private readonly jpeg_error_mgr m_err;

        private int m_quality = 75;
        private int m_pixelFormat;
        private int m_subsampling;
        private byte[] m_pixels;
        private int m_rowBytes;
        private int m_nextScanline;

        public jpeg_compress_struct(jpeg_error_mgr errorManager)
        {
            m_err = errorManager;
        }

        /// <summary>
        /// Where the compressed data goes.
        /// </summary>
        public jpeg_destination_mgr Dest { get; set; }

        public int Image_width { get; set; }

        public int Image_height { get; set; }

        /// <summary>
        /// Samples per pixel of the rows given: 1 (greyscale), 3 (RGB) or 4 (CMYK).
        /// </summary>
        public int Input_components { get; set; }

        /// <summary>
        /// The colour space of the rows given: greyscale, RGB or CMYK.
        /// </summary>
        public J_COLOR_SPACE In_color_space { get; set; }

        /// <summary>
        /// Quality 75.
        /// </summary>
        public void jpeg_set_defaults()
        {
            m_quality = 75;
        }

        /// <summary>
        /// The quality, 1 (worst) to 100 (best). The output is always baseline.
        /// </summary>
        public void jpeg_set_quality(int quality, bool force_baseline)
        {
            m_quality = Math.Min(Math.Max(quality, 1), 100);
        }

        public void jpeg_start_compress(bool write_all_tables)
        {
            if (Image_width <= 0 || Image_height <= 0 || Input_components <= 0)
                m_err.Fail("The image size or its number of components is zero");

            int expectedComponents;
            switch (In_color_space)
            {
                case J_COLOR_SPACE.JCS_GRAYSCALE:
                    expectedComponents = 1;
                    m_pixelFormat = TurboJpegNative.TJPF_GRAY;
                    m_subsampling = TurboJpegNative.TJSAMP_GRAY;
                    break;

                case J_COLOR_SPACE.JCS_RGB:
                    expectedComponents = 3;
                    m_pixelFormat = TurboJpegNative.TJPF_RGB;
                    m_subsampling = TurboJpegNative.TJSAMP_420;
                    break;

                case J_COLOR_SPACE.JCS_CMYK:
                    expectedComponents = 4;
                    m_pixelFormat = TurboJpegNative.TJPF_CMYK;
                    m_subsampling = TurboJpegNative.TJSAMP_444;
                    break;

                default:
                    expectedComponents = 0;
                    break;
            }

            if (Input_components != expectedComponents)
                m_err.Fail("The rows are in a colour space the encoder does not take");

            m_rowBytes = Image_width * Input_components;
            m_pixels = new byte[(long)m_rowBytes * Image_height];
            m_nextScanline = 0;
            Dest.init_destination();
        }

        /// <summary>
        /// Takes the next <paramref name="num_lines"/> rows; returns how many were taken.
        /// </summary>
        public int jpeg_write_scanlines(byte[][] scanlines, int num_lines)
        {
            int count = Math.Min(num_lines, Image_height - m_nextScanline);
            for (int i = 0; i < count; i++)
            {
                Buffer.BlockCopy(scanlines[i], 0, m_pixels, (int)((long)m_nextScanline * m_rowBytes), m_rowBytes);
                m_nextScanline++;
            }

            return count;
        }

        /// <summary>
        /// Compresses the rows and writes the JPEG data to <see cref="Dest"/>.
        /// </summary>
        public void jpeg_finish_compress()
        {
            if (m_nextScanline < Image_height)
                m_err.Fail("Fewer rows were given than the image height");

            IntPtr handle = TurboJpegNative.tjInitCompress();
            IntPtr jpeg = IntPtr.Zero;
            try
            {
                UIntPtr size = UIntPtr.Zero;
                if (TurboJpegNative.tjCompress2(handle, m_pixels, Image_width, m_rowBytes, Image_height, m_pixelFormat,
                    ref jpeg, ref size, m_subsampling, m_quality, 0) != 0)
                {
                    m_err.Fail(TurboJpegNative.GetError(handle));
                }

                var bytes = new byte[(int)size.ToUInt64()];
                System.Runtime.InteropServices.Marshal.Copy(jpeg, bytes, 0, bytes.Length);
                if (!Dest.Emit(bytes, bytes.Length))
                    m_err.Fail("The destination did not take the data");
            }
            finally
            {
                if (jpeg != IntPtr.Zero)
                    TurboJpegNative.tjFree(jpeg);

                TurboJpegNative.tjDestroy(handle);
            }

            Dest.term_destination();
            m_pixels = null;
        }
    }
}
