using System;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Images.Jpeg;
using BitMiracle.Quaralix.Pdf.Internal.Images.Jpeg2000;
using BitMiracle.Quaralix.Pdf.Internal.Images.TiffRelated;
using BitMiracle.LibJpeg.Classic;
using BitMiracle.LibTiff.Classic;
using BitMiracle.OpenJpeg.NET;

namespace BitMiracle.Quaralix.Pdf.Internal.Images
{
    /// <summary>
    /// JPEG through the JPEG library: DCT data is decompressed into a TIFF and read back from
    /// it; samples are compressed through the destination managers. JPEG 2000 encoding through
    /// the JPEG 2000 library.
    /// </summary>
    internal static partial class ImageCodecs
    {
        /// <summary>
        /// The samples of DCTDecode data: 8-bit grey, RGB or CMYK (as stored).
        /// </summary>
        private static byte[] decodeDct(IDocument document, Stream data)
        {
            jpeg_decompress_struct decompressor = new jpeg_decompress_struct(new LibJpegErrorHandler());
            decompressor.jpeg_stdio_src(data);
            decompressor.jpeg_read_header(true);

            // A grey image goes to the TIFF as a palette image of all 256 levels.
            decompressor.Desired_number_of_colors = 256;

            MemoryStream tiffData = new MemoryStream();
            TiffDestinationManager destination = new TiffDestinationManager(decompressor, new TiffAlwaysOpenStream(tiffData), Compression.NONE);
            decompressor.jpeg_start_decompress();
            byte[][] rows = { destination.Buffer };
            while (decompressor.Output_scanline < decompressor.Output_height)
            {
                decompressor.jpeg_read_scanlines(rows, 1);
                destination.StoreScanline();
            }

            decompressor.jpeg_finish_decompress();
            destination.Finish();

            using (Tiff tif = OpenTiff(document, tiffData, "r"))
                return ReadScanlines(tif, decompressor.Output_width * decompressor.Output_components, decompressor.Output_height);
        }

        /// <summary>
        /// The 8-bit samples (grey, RGB or CMYK) compressed with JPEG at the quality.
        /// </summary>
        public static Stream EncodeJpeg(IDocument document, ImageRaster raster, int quality)
        {
            Stream output = document.CreateStream(0);
            jpeg_compress_struct compressor = new jpeg_compress_struct(new LibJpegErrorHandler());
            compressor.Dest = new VirtualStreamDestinationManager(output);
            compressor.Image_width = raster.Width;
            compressor.Image_height = raster.Height;
            compressor.Input_components = raster.ComponentCount;
            compressor.In_color_space = raster.ComponentCount == 1 ? J_COLOR_SPACE.JCS_GRAYSCALE :
                (raster.ComponentCount == 4 ? J_COLOR_SPACE.JCS_CMYK : J_COLOR_SPACE.JCS_RGB);
            compressor.jpeg_set_defaults();
            compressor.jpeg_set_quality(quality, true);

            int rowLength = raster.RowLength;
            byte[][] rows = { new byte[rowLength] };
            JpegDestinationManager destination = new JpegDestinationManager(compressor, rows);
            for (int y = 0; y < raster.Height; y++)
            {
                Buffer.BlockCopy(raster.Data, y * rowLength, destination.Buffer, 0, rowLength);
                destination.StoreScanline();
            }

            destination.Finish();
            return output;
        }

        /// <summary>
        /// DCT data decompressed straight into a JPEG 2000 image and compressed at the quality.
        /// </summary>
        public static Stream EncodeJpeg2000(IDocument document, Stream dctData, int quality)
        {
            jpeg_decompress_struct decompressor = new jpeg_decompress_struct(new LibJpegErrorHandler());
            decompressor.jpeg_stdio_src(dctData);
            decompressor.jpeg_read_header(true);

            opj_cparameters_t parameters = createJpeg2000Parameters(quality);
            opj_image_t image = JpegToOpjImageConverter.Convert(decompressor, parameters);
            decompressor.jpeg_finish_decompress();
            return encodeJpeg2000(document, image, parameters);
        }

        /// <summary>
        /// The 8-bit samples compressed with JPEG 2000 at the quality (100 is lossless).
        /// </summary>
        public static Stream EncodeJpeg2000(IDocument document, ImageRaster raster, int quality)
        {
            int count = raster.ComponentCount;
            opj_image_cmptparm_t[] componentParameters = new opj_image_cmptparm_t[count];
            for (int c = 0; c < count; c++)
            {
                componentParameters[c].dx = 1;
                componentParameters[c].dy = 1;
                componentParameters[c].w = (uint)raster.Width;
                componentParameters[c].h = (uint)raster.Height;
                componentParameters[c].prec = 8;
                componentParameters[c].bpp = 8;
            }

            OPJ_COLOR_SPACE colorSpace = count == 1 ? OPJ_COLOR_SPACE.OPJ_CLRSPC_GRAY :
                (count == 4 ? OPJ_COLOR_SPACE.OPJ_CLRSPC_CMYK : OPJ_COLOR_SPACE.OPJ_CLRSPC_SRGB);
            opj_image_t image = new opj_image_t((uint)count, componentParameters, colorSpace);
            image.x1 = (uint)raster.Width;
            image.y1 = (uint)raster.Height;

            byte[] samples = raster.Data;
            int pixels = raster.Width * raster.Height;
            for (int c = 0; c < count; c++)
            {
                int[] data = image.comps[c].data;
                for (int i = 0; i < pixels; i++)
                    data[i] = samples[i * count + c];
            }

            return encodeJpeg2000(document, image, createJpeg2000Parameters(quality));
        }

        /// <summary>
        /// One quality layer: lossless at 100, else the lossy wavelet at a compression ratio
        /// that grows as the quality falls (2:1 at 90, 26:1 at 50, 82:1 at 10).
        /// </summary>
        private static opj_cparameters_t createJpeg2000Parameters(int quality)
        {
            opj_cparameters_t parameters = new opj_cparameters_t();
            parameters.tcp_numlayers = 1;
            parameters.cp_disto_alloc = 1;
            if (quality >= 100)
            {
                parameters.tcp_rates[0] = 0;
                parameters.irreversible = 0;
            }
            else
            {
                int loss = 100 - quality;
                parameters.tcp_rates[0] = 1 + loss * loss / 100f;
                parameters.irreversible = 1;
            }

            return parameters;
        }

        private static Stream encodeJpeg2000(IDocument document, opj_image_t image, opj_cparameters_t parameters)
        {
            // The colour transform of three components makes RGB data smaller; a small image
            // has fewer resolution levels (each halves it).
            parameters.tcp_mct = (byte)(image.numcomps == 3 ? 1 : 0);
            int smallest = (int)Math.Min(image.x1 - image.x0, image.y1 - image.y0);
            int levels = 1;
            while (levels < parameters.numresolution && (1 << levels) <= smallest)
                levels++;

            parameters.numresolution = levels;

            Stream output = document.CreateStream(0);
            try
            {
                Jpeg2000Encoder.Encode(image, parameters, OPJ_CODEC_FORMAT.OPJ_CODEC_JP2, output);
            }
            catch (InvalidOperationException e)
            {
                throw new PdfException(e.Message, e);
            }

            return output;
        }
    }
}
