/*
 * Brings JPEG 2000 data into the PDF image model and converts decoded JPEG data into an OpenJpeg
 * image. Jpeg2000Image checks a stream for a valid JPEG 2000 header and, for its single frame,
 * copies bit depth, size, component count and colour space from the decoder and attaches the
 * stream to the frame's image with the JPXDecode filter. JpegToOpjImageConverter builds an
 * opj_image_t with one 8-bit component per output channel of a libjpeg decompressor, then starts
 * decompression and copies each scanline into the component planes using lookup-table conversion
 * routines.
 */
using System;
using System.IO;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.LibJpeg.Classic;
using BitMiracle.OpenJpeg.NET;

namespace BitMiracle.Quaralix.Pdf.Internal.Images.Jpeg2000
{
    #region Jpeg2000Image

    /// <summary>
    /// JPEG compression standard provides two content encodings - JFIF and JPEG 2000. Image with most common JFIF 
    /// encoding is internally represented in <see cref="JpegImage"/> class. Less common JPEG 2000 encoding is 
    /// represented here by <see cref="Jpeg2000Image"/> class.
    /// </summary>
    internal class Jpeg2000Image : ImageFramesImpl
    {
        #region Variables and Properties

        private static readonly LogWrapper Log = new LogWrapper("Jpeg2000Image");

        #endregion

        #region Constructors and Destructors

        public Jpeg2000Image(IDocument doc)
            : base(doc)
        {
        }

        #endregion

        #region Methods

        #region public static
        /// <summary>
        /// Returns true only when a decoder over the stream finds a valid header; any exception
        /// while opening or reading is logged and turned into false.
        /// </summary>
        public static bool ProbeFileMarker(Stream stream)
        {
            try
            {
                using (Jpeg2000Decoder decoder = new Jpeg2000Decoder(stream))
                {
                    decoder.OpenAndReadHeader(false);
                    return decoder.FoundValidHeader;
                }   
            }
            catch (Exception e)
            {
                Log.Error("Failed to probe JPEG 2000 stream", e);
                return false;
            }
        }
        #endregion

        #region public
        public override void LoadFrame(int index)
        {
            // A JPEG 2000 image is treated as a single frame, so only index 0 is accepted.
            if (index != 0)
                throw new ArgumentOutOfRangeException("index");

            using (var decoder = new Jpeg2000Decoder(m_stream))
            {
                decoder.OpenAndReadHeader(false);
                // An invalid header stops loading before any frame property is set.
                if (!decoder.FoundValidHeader)
                    throw new InvalidOperationException("Failed to load JPEG 2000 stream");

                ActiveFrame.Image.BitsPerComponent = decoder.GetBitsPerComponent(m_document.OnError);
                ActiveFrame.Image.Height = decoder.Height;
                ActiveFrame.Image.Width = decoder.Width;
                ActiveFrame.Image.ComponentCount = decoder.ComponentCount;

                // Only the JP2 container has its decoded colour space mapped; for other codec
                // formats a default colour space is added when needed.
                if (decoder.Codec == OPJ_CODEC_FORMAT.OPJ_CODEC_JP2)
                    addColorspaceName(decoder.Colorspace);
                else
                    ActiveFrame.Image.AddDefaultColorSpaceIfNeeded();

                // The JPXDecode filter marks the attached data as JPEG 2000 for PDF readers.
                ActiveFrame.Image.DictionaryStream.SetStream(m_document, m_stream, Filter.JPXDecode);
            }
        }

        #endregion

        #region private methods
        /// <summary>
        /// Left empty: the whole stream is the one frame that LoadFrame(0) loads.
        /// </summary>
        protected override void constructFrames()
        {
            // do nothing as separation of frames in JPX format is not specified. 
        }
        
        /// <summary>
        /// Maps gray, sRGB and CMYK to the PDF device colour spaces; any other value leaves
        /// ColorSpace as it was.
        /// </summary>
        private void addColorspaceName(OPJ_COLOR_SPACE colorspace)
        {
            PdfNameImpl name = null;

            switch (colorspace)
            {
                case OPJ_COLOR_SPACE.OPJ_CLRSPC_GRAY:
                    name = PdfNameImpl.CreateFromName("DeviceGray");
                    break;

                case OPJ_COLOR_SPACE.OPJ_CLRSPC_SRGB:
                    name = PdfNameImpl.CreateFromName("DeviceRGB");
                    break;

                case OPJ_COLOR_SPACE.OPJ_CLRSPC_CMYK:
                    name = PdfNameImpl.CreateFromName("DeviceCMYK");
                    break;
            }

            if (name != null)
                ActiveFrame.Image.ColorSpace = name;
        }
        #endregion
        #endregion
    }

    #endregion

    #region JpegToOpjImageConverter

    internal class JpegToOpjImageConverter
    {
        /// <summary>
        /// Takes subsampling and the image offset from parameters, starts decompression on cinfo
        /// and returns an image holding every scanline it reads.
        /// </summary>
        public static opj_image_t Convert(jpeg_decompress_struct cinfo, opj_cparameters_t parameters)
        {
            // Unlike the TIFF destination, n-channel output is not accepted here.
            if (cinfo.Out_color_space != J_COLOR_SPACE.JCS_GRAYSCALE && 
                cinfo.Out_color_space != J_COLOR_SPACE.JCS_RGB &&
                cinfo.Out_color_space != J_COLOR_SPACE.JCS_CMYK)
            {
                throw new UnsupportedImageException("Failed to decompress JPEG image data.");
            }

            cinfo.jpeg_calc_output_dimensions();

            // output_channels and numc both end up as the component count of the colour space: 1,
            // 3 or 4.
            ushort output_channels = 0;
            int numc = 0;
            OPJ_COLOR_SPACE jpcolorspace = OPJ_COLOR_SPACE.OPJ_CLRSPC_UNKNOWN;

            switch (cinfo.Out_color_space)
            {
                case J_COLOR_SPACE.JCS_RGB:
                    output_channels = 3;
                    jpcolorspace = OPJ_COLOR_SPACE.OPJ_CLRSPC_SRGB;
                    numc = 3;
                    break;

                case J_COLOR_SPACE.JCS_CMYK:
                    output_channels = 4;
                    jpcolorspace = OPJ_COLOR_SPACE.OPJ_CLRSPC_CMYK;
                    numc = 4;
                    break;
                
                case J_COLOR_SPACE.JCS_GRAYSCALE:
                    output_channels = 1;
                    jpcolorspace = OPJ_COLOR_SPACE.OPJ_CLRSPC_GRAY;
                    numc = 1;
                    break;

                // Not reached, since the check above admits only the three cases handled.
                default:
                    break;
            }

            const ushort BitsPerSample = 8;
            // The first routine, picked by bit depth, unpacks a row of bytes into ints; the
            // second, picked by component count, splits those interleaved pixels into
            // per-component planes.
            Jpeg2000ConversionUtils.convert_XXx32s_C1R fConvertXToC1R = Jpeg2000ConversionUtils.convert_XXu32s_C1R_LUT[BitsPerSample];
            Jpeg2000ConversionUtils.convert_32s_CXPX fConvertCToRGBA = Jpeg2000ConversionUtils.convert_32s_CXPX_LUT[numc];

            // Initialize image                        
            opj_image_cmptparm_t[] cmptparm = new opj_image_cmptparm_t[4];

            int subsampling_dx = parameters.subsampling_dx;
            int subsampling_dy = parameters.subsampling_dy;
            int width = cinfo.Output_width;
            int height = cinfo.Output_height;

            // Every component gets the same size, 8-bit precision and subsampling; the array has
            // room for four, but only numc entries are filled.
            for (int i = 0; i < numc; i++)
            {
                cmptparm[i] = new opj_image_cmptparm_t();
                cmptparm[i].prec = BitsPerSample;
                cmptparm[i].bpp = BitsPerSample;
                cmptparm[i].dx = (uint)subsampling_dx;
                cmptparm[i].dy = (uint)subsampling_dy;
                cmptparm[i].w = (uint)width;
                cmptparm[i].h = (uint)height;
            }
            
            opj_image_t image = new opj_image_t((uint)numc, cmptparm, jpcolorspace);
          
            // set image offset and reference grid
            image.x0 = (uint)parameters.image_offset_x0;
            image.y0 = (uint)parameters.image_offset_y0;
            // The far edge covers the last sampled pixel, e.g. width 100, dx 1, x0 0 gives x1 =
            // 100, while x0 10 and dx 2 give 10 + 99 × 2 + 1 = 209.
            image.x1 = (uint)((image.x0 != 0) ? image.x0 + (width - 1) * subsampling_dx + 1 : (width - 1) * subsampling_dx + 1);
            image.y1 = (uint)((image.y0 != 0) ? image.y0 + (height - 1) * subsampling_dy + 1 : (height - 1) * subsampling_dy + 1);

            // Collects each component's data array for the plane-splitting routine.
            int[][] data = new int[4][];
            for (int i = 0; i < numc; i++)
            {
                data[i] = image.comps[i].data;
            }

            // The last component is marked as not alpha, e.g. the K plane for CMYK.
            image.comps[numc - 1].alpha = 0;

          
            int full_row_buffer_size = cinfo.Output_width * cinfo.Output_components;
            
            byte[] buffer = new byte[full_row_buffer_size];
            // jpeg_read_scanlines takes an array of row buffers, and a one-row array makes each
            // call return at most one scanline.
            byte[][] barray = new byte[1][];
            barray[0] = buffer;

            /* Start decompressor */
            cinfo.jpeg_start_decompress();
     
            // Bytes per converted row, rounded up to whole bytes: for width 100 RGB, (100 × 3 × 8
            // + 7) / 8 = 300.
            uint scanline_bit_width = (uint)width * output_channels * BitsPerSample + 7;
            uint scanline_byte_width = scanline_bit_width / 8;

            int[] pixels = new int[width * output_channels];

            int offset = 0;

            // height counts the rows still to convert and drops by one for each converted row, so
            // the loop also stops once every row is stored.
            for (int row = 0; height > 0 && row < cinfo.Output_height; row++)
            {
                uint buffer_index = 0;
                // Bytes available are the scanlines read (0 or 1) times the full row size, so a
                // zero read skips the inner loop.
                uint bytes_in_buffer = (uint)(cinfo.jpeg_read_scanlines(barray, 1) * full_row_buffer_size);
               
                while (bytes_in_buffer >= scanline_byte_width)
                {
                    fConvertXToC1R(buffer, buffer_index, pixels, (uint)width * output_channels);
                    // offset grows by width per row, so row r lands at r × width in each component
                    // plane.
                    fConvertCToRGBA(pixels, data, offset, (uint)width);
                    offset = offset + width;

                    buffer_index += scanline_byte_width;
                    bytes_in_buffer -= scanline_byte_width;
                    
                    --height;    
                }
            }
         
            return image;
        }
    }

    #endregion
}
