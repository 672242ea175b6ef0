using System;
using System.IO;
using BitMiracle.LibJpeg.Classic;
using BitMiracle.OpenJpeg.NET;
using BitMiracle.Quaralix.Pdf.Internal.Images.Jpeg;
using Xunit;

namespace Quaralix.Tests
{
    /// <summary>
    /// The JPEG and JPEG 2000 library stand-ins (stubs/LibJpeg over libturbojpeg, stubs/OpenJpeg
    /// over libopenjp2) used the way the image code uses them: samples encoded and decoded back,
    /// and the header fields the image code reads.
    /// </summary>
    public class JpegStandInTests
    {
        private const int Width = 64;
        private const int Height = 48;

        /// <summary>
        /// Interleaved samples: gradients with a checker pattern, different per component.
        /// </summary>
        private static byte[] makeSamples(int components)
        {
            byte[] samples = new byte[Width * Height * components];
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    for (int c = 0; c < components; c++)
                    {
                        int value = (c % 2 == 0 ? x * 3 : y * 4) + ((x / 4 + y / 4) % 2) * 30 + c * 10;
                        samples[(y * Width + x) * components + c] = (byte)Math.Min(255, value);
                    }
                }
            }

            return samples;
        }

        private static double meanDifference(byte[] expected, byte[] actual)
        {
            Assert.Equal(expected.Length, actual.Length);
            double sum = 0;
            for (int i = 0; i < expected.Length; i++)
                sum += Math.Abs(expected[i] - actual[i]);

            return sum / expected.Length;
        }

        private static byte[] compressJpeg(byte[] samples, int components, J_COLOR_SPACE colorSpace, int quality)
        {
            jpeg_compress_struct compressor = new jpeg_compress_struct(new jpeg_error_mgr());
            MemoryStream output = new MemoryStream();
            compressor.Dest = new VirtualStreamDestinationManager(output);
            compressor.Image_width = Width;
            compressor.Image_height = Height;
            compressor.Input_components = components;
            compressor.In_color_space = colorSpace;
            compressor.jpeg_set_defaults();
            compressor.jpeg_set_quality(quality, true);
            compressor.jpeg_start_compress(true);

            byte[][] row = { new byte[Width * components] };
            for (int y = 0; y < Height; y++)
            {
                Buffer.BlockCopy(samples, y * row[0].Length, row[0], 0, row[0].Length);
                Assert.Equal(1, compressor.jpeg_write_scanlines(row, 1));
            }

            compressor.jpeg_finish_compress();
            return output.ToArray();
        }

        [Theory]
        [InlineData(1, J_COLOR_SPACE.JCS_GRAYSCALE, J_COLOR_SPACE.JCS_GRAYSCALE)]
        [InlineData(3, J_COLOR_SPACE.JCS_RGB, J_COLOR_SPACE.JCS_YCbCr)]
        [InlineData(4, J_COLOR_SPACE.JCS_CMYK, J_COLOR_SPACE.JCS_YCCK)]
        public void JpegRoundTripKeepsSamplesAndHonoursQuality(int components, J_COLOR_SPACE colorSpace, J_COLOR_SPACE stored)
        {
            byte[] samples = makeSamples(components);
            byte[] low = compressJpeg(samples, components, colorSpace, 20);
            byte[] high = compressJpeg(samples, components, colorSpace, 95);
            Assert.True(high.Length > low.Length, "quality 95 gives " + high.Length + " bytes, quality 20 " + low.Length);

            jpeg_decompress_struct decompressor = new jpeg_decompress_struct(new jpeg_error_mgr());
            decompressor.jpeg_stdio_src(new MemoryStream(high));
            Assert.Equal(ReadResult.JPEG_HEADER_OK, decompressor.jpeg_read_header(true));
            Assert.Equal(stored, decompressor.Jpeg_color_space);
            Assert.Equal(colorSpace, decompressor.Out_color_space);

            decompressor.jpeg_start_decompress();
            Assert.Equal(Width, decompressor.Output_width);
            Assert.Equal(Height, decompressor.Output_height);
            Assert.Equal(components, decompressor.Output_components);

            byte[] decoded = new byte[samples.Length];
            byte[][] row = { new byte[Width * components] };
            for (int y = 0; y < Height; y++)
            {
                Assert.Equal(1, decompressor.jpeg_read_scanlines(row, 1));
                Buffer.BlockCopy(row[0], 0, decoded, y * row[0].Length, row[0].Length);
            }

            Assert.Equal(0, decompressor.jpeg_read_scanlines(row, 1));
            decompressor.jpeg_finish_decompress();
            Assert.True(meanDifference(samples, decoded) < 3);
        }

        [Fact]
        public void JpegHeaderOfTablesOnlyAndOfNonJpegData()
        {
            // SOI, a quantization table, EOI: the JPEGTABLES of a TIFF
            byte[] tables = new byte[2 + 4 + 65 + 2];
            tables[0] = 0xFF;
            tables[1] = 0xD8;
            tables[2] = 0xFF;
            tables[3] = 0xDB;
            tables[5] = 67;
            tables[tables.Length - 2] = 0xFF;
            tables[tables.Length - 1] = 0xD9;

            jpeg_decompress_struct decompressor = new jpeg_decompress_struct(new jpeg_error_mgr());
            decompressor.jpeg_stdio_src(new MemoryStream(tables));
            Assert.Equal(ReadResult.JPEG_HEADER_TABLES_ONLY, decompressor.jpeg_read_header(false));
            Assert.True(decompressor.m_marker.SawSOI());
            Assert.False(decompressor.m_marker.SawSOF());
            Assert.Equal(0, decompressor.m_input_scan_number);

            decompressor = new jpeg_decompress_struct(new jpeg_error_mgr());
            decompressor.jpeg_stdio_src(new MemoryStream(new byte[] { 0x89, 0x50, 0x4E, 0x47 }));
            Assert.Throws<InvalidDataException>(() => decompressor.jpeg_read_header(true));
        }

        [Theory]
        [InlineData(1, OPJ_CODEC_FORMAT.OPJ_CODEC_J2K)]
        [InlineData(1, OPJ_CODEC_FORMAT.OPJ_CODEC_JP2)]
        [InlineData(3, OPJ_CODEC_FORMAT.OPJ_CODEC_J2K)]
        [InlineData(3, OPJ_CODEC_FORMAT.OPJ_CODEC_JP2)]
        public void Jpeg2000RoundTripKeepsSamplesAndHonoursRate(int components, OPJ_CODEC_FORMAT format)
        {
            byte[] samples = makeSamples(components);
            OPJ_COLOR_SPACE colorSpace = components == 1 ? OPJ_COLOR_SPACE.OPJ_CLRSPC_GRAY : OPJ_COLOR_SPACE.OPJ_CLRSPC_SRGB;

            byte[] lossless = encodeJpeg2000(samples, components, colorSpace, format, 0);
            byte[] lossy = encodeJpeg2000(samples, components, colorSpace, format, 8);
            Assert.True(lossy.Length < lossless.Length, "ratio 8 gives " + lossy.Length + " bytes, lossless " + lossless.Length);

            Assert.Equal(0, meanDifference(samples, decodeJpeg2000(lossless, components, format, colorSpace)));
            Assert.True(meanDifference(samples, decodeJpeg2000(lossy, components, format, colorSpace)) < 8);
        }

        [Fact]
        public void Jpeg2000HeaderOfOtherDataIsNotValid()
        {
            using (Jpeg2000Decoder decoder = new Jpeg2000Decoder(new MemoryStream(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 16 })))
            {
                decoder.OpenAndReadHeader(false);
                Assert.False(decoder.FoundValidHeader);
            }

            // a codestream whose SIZ marker is cut short
            using (Jpeg2000Decoder decoder = new Jpeg2000Decoder(new MemoryStream(new byte[] { 0xFF, 0x4F, 0xFF, 0x51, 0, 41, 0, 0 })))
            {
                decoder.OpenAndReadHeader(false);
                Assert.False(decoder.FoundValidHeader);
                Assert.Throws<InvalidDataException>(() => decoder.Decode());
            }
        }

        private static byte[] encodeJpeg2000(byte[] samples, int components, OPJ_COLOR_SPACE colorSpace, OPJ_CODEC_FORMAT format, float rate)
        {
            opj_cparameters_t parameters = new opj_cparameters_t();
            parameters.tcp_numlayers = 1;
            parameters.cp_disto_alloc = 1;
            parameters.tcp_rates[0] = rate;
            parameters.irreversible = rate > 0 ? 1 : 0;
            parameters.numresolution = 4;

            opj_image_cmptparm_t[] componentParameters = new opj_image_cmptparm_t[components];
            for (int c = 0; c < components; c++)
            {
                componentParameters[c].dx = 1;
                componentParameters[c].dy = 1;
                componentParameters[c].w = Width;
                componentParameters[c].h = Height;
                componentParameters[c].prec = 8;
            }

            opj_image_t image = new opj_image_t((uint)components, componentParameters, colorSpace);
            image.x1 = Width;
            image.y1 = Height;
            for (int i = 0; i < Width * Height; i++)
            {
                for (int c = 0; c < components; c++)
                    image.comps[c].data[i] = samples[i * components + c];
            }

            MemoryStream output = new MemoryStream();
            Jpeg2000Encoder.Encode(image, parameters, format, output);
            return output.ToArray();
        }

        private static byte[] decodeJpeg2000(byte[] data, int components, OPJ_CODEC_FORMAT format, OPJ_COLOR_SPACE colorSpace)
        {
            using (Jpeg2000Decoder decoder = new Jpeg2000Decoder(new MemoryStream(data)))
            {
                decoder.OpenAndReadHeader(false);
                Assert.True(decoder.FoundValidHeader);
                Assert.Equal(format, decoder.Codec);
                Assert.Equal(Width, decoder.Width);
                Assert.Equal(Height, decoder.Height);
                Assert.Equal(components, decoder.ComponentCount);
                Assert.Equal(8, decoder.GetBitsPerComponent(message => Assert.Fail(message)));
                Assert.Equal(format == OPJ_CODEC_FORMAT.OPJ_CODEC_JP2 ? colorSpace : OPJ_COLOR_SPACE.OPJ_CLRSPC_UNSPECIFIED, decoder.Colorspace);

                opj_image_t image = decoder.Decode();
                byte[] samples = new byte[Width * Height * components];
                for (int i = 0; i < Width * Height; i++)
                {
                    for (int c = 0; c < components; c++)
                        samples[i * components + c] = (byte)Math.Max(0, Math.Min(255, image.comps[c].data[i]));
                }

                return samples;
            }
        }
    }
}
