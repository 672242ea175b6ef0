using System;
using System.Collections.Generic;
using System.IO;
using BitMiracle.LibTiff.Classic;
using BitMiracle.Quaralix.Pdf.Internal.Images.TiffRelated;
using Xunit;

namespace Quaralix.Tests
{
    /// <summary>
    /// The TIFF library stand-in (stubs/LibTiff, over libtiff) used the way the image code uses it:
    /// a TIFF written to and read from a caller's stream, page by page.
    /// </summary>
    public class TiffStandInTests
    {
        private class RecordingHandler : TiffErrorHandler
        {
            public readonly List<string> Errors = new List<string>();

            public override void ErrorHandler(Tiff tif, string module, string fmt, params object[] ap)
            {
                Errors.Add(string.Format(fmt, ap));
            }
        }

        private class ThrowingHandler : TiffErrorHandler
        {
            public override void ErrorHandler(Tiff tif, string module, string fmt, params object[] ap)
            {
                throw new InvalidDataException(string.Format(fmt, ap));
            }
        }

        private static byte[] row(int page, int y, int length)
        {
            byte[] result = new byte[length];
            for (int i = 0; i < length; i++)
                result[i] = (byte)(page * 50 + y * 3 + (i / 3) * 5);

            return result;
        }

        [Theory]
        [InlineData(Compression.NONE)]
        [InlineData(Compression.LZW)]
        [InlineData(Compression.DEFLATE)]
        [InlineData(Compression.PACKBITS)]
        [InlineData(Compression.JPEG)]
        public void RgbPagesWrittenAndReadBack(Compression compression)
        {
            const int Width = 40, Height = 16;
            var data = new MemoryStream();
            var stream = new TiffAlwaysOpenStream(data);
            using (Tiff tif = Tiff.ClientOpen("pages", "w", null, stream, new ThrowingHandler()))
            {
                for (int page = 0; page < 2; page++)
                {
                    tif.SetField(TiffTag.IMAGEWIDTH, Width);
                    tif.SetField(TiffTag.IMAGELENGTH, Height);
                    tif.SetField(TiffTag.BITSPERSAMPLE, 8);
                    tif.SetField(TiffTag.SAMPLESPERPIXEL, 3);
                    tif.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                    tif.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                    tif.SetField(TiffTag.COMPRESSION, compression);
                    tif.SetField(TiffTag.ROWSPERSTRIP, compression == Compression.JPEG ? Height : 1);
                    tif.SetField(TiffTag.XRESOLUTION, (short)150);
                    tif.SetField(TiffTag.YRESOLUTION, 72.5);
                    tif.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.CENTIMETER);
                    tif.SetField(TiffTag.SOFTWARE, Tiff.GetVersion());
                    for (int y = 0; y < Height; y++)
                        Assert.True(tif.WriteScanline(row(page, y, Width * 3), y));

                    Assert.True(tif.WriteDirectory());
                }
            }

            data.Position = 0;
            using (Tiff tif = Tiff.ClientOpen("pages", "r", null, stream, new ThrowingHandler()))
            {
                Assert.Equal(2, tif.NumberOfDirectories());
                Assert.True(tif.SetDirectory(1));
                Assert.Equal(Width, tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt());
                Assert.Equal((int)compression, tif.GetField(TiffTag.COMPRESSION)[0].ToInt());
                Assert.Equal(150f, tif.GetField(TiffTag.XRESOLUTION)[0].Value);
                Assert.Equal(72.5f, tif.GetField(TiffTag.YRESOLUTION)[0].Value);
                Assert.Equal(3, tif.GetField(TiffTag.RESOLUTIONUNIT)[0].ToInt());
                Assert.StartsWith("LIBTIFF", (string)tif.GetField(TiffTag.SOFTWARE)[0].Value);
                Assert.Null(tif.GetField(TiffTag.TILEWIDTH));

                if (compression != Compression.JPEG)
                {
                    byte[] line = new byte[tif.ScanlineSize()];
                    Assert.True(tif.ReadScanline(line, Height - 1));
                    Assert.Equal(row(1, Height - 1, Width * 3), line);
                }

                int[] raster = new int[Width * Height];
                Assert.True(tif.ReadRGBAImageOriented(Width, Height, raster, Orientation.TOPLEFT, false));
                int tolerance = compression == Compression.JPEG ? 12 : 0;
                byte[] expected = row(1, 5, Width * 3);
                int pixel = raster[5 * Width + 7];
                Assert.InRange(pixel & 0xff, expected[21] - tolerance, expected[21] + tolerance);
                Assert.InRange((pixel >> 16) & 0xff, expected[23] - tolerance, expected[23] + tolerance);
            }
        }

        [Theory]
        [InlineData(Compression.CCITTFAX3)]
        [InlineData(Compression.CCITTFAX4)]
        public void BilevelFaxStripsWrittenAndReadBack(Compression compression)
        {
            const int Width = 96, Height = 30;
            int stride = (Width + 7) / 8;
            byte[] image = new byte[stride * Height];
            for (int i = 0; i < image.Length; i++)
                image[i] = (byte)((i / stride) % 3 == 0 ? 0xF0 : 0x0F);

            var data = new MemoryStream();
            var stream = new TiffAlwaysOpenStream(data);
            using (Tiff tif = Tiff.ClientOpen("fax", "w", null, stream, new ThrowingHandler()))
            {
                tif.SetField(TiffTag.IMAGEWIDTH, Width);
                tif.SetField(TiffTag.IMAGELENGTH, Height);
                tif.SetField(TiffTag.BITSPERSAMPLE, 1);
                tif.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                tif.SetField(TiffTag.COMPRESSION, compression);
                tif.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISWHITE);
                tif.SetField(TiffTag.ROWSPERSTRIP, Height);
                Assert.Equal(stride, tif.ScanlineSize());
                Assert.True(tif.WriteEncodedStrip(0, image, image.Length) > 0);
            }

            data.Position = 0;
            using (Tiff tif = Tiff.ClientOpen("fax", "r", null, stream, new ThrowingHandler()))
            {
                Assert.Equal(1, tif.NumberOfStrips());
                int stored = tif.GetField(TiffTag.STRIPBYTECOUNTS)[0].ToIntArray()[0];
                byte[] raw = new byte[stored];
                Assert.Equal(stored, tif.ReadRawStrip(0, raw, 0, -1));

                byte[] decoded = new byte[tif.StripSize()];
                Assert.Equal(image.Length, tif.ReadEncodedStrip(0, decoded, 0, decoded.Length));
                Assert.Equal(image, decoded);
            }
        }

        [Fact]
        public void PaletteAndExtraSamplesTagsRoundTrip()
        {
            var data = new MemoryStream();
            var stream = new TiffAlwaysOpenStream(data);
            using (Tiff tif = Tiff.ClientOpen("palette", "w", null, stream, new ThrowingHandler()))
            {
                tif.SetField(TiffTag.IMAGEWIDTH, 2);
                tif.SetField(TiffTag.IMAGELENGTH, 1);
                tif.SetField(TiffTag.BITSPERSAMPLE, 8);
                tif.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                tif.SetField(TiffTag.PHOTOMETRIC, Photometric.PALETTE);
                // Fewer entries than 2^BitsPerSample, as a JPEG quantizer may give.
                ushort[] red = { 0xFF00, 0 };
                ushort[] other = { 0, 0x8000 };
                tif.SetField(TiffTag.COLORMAP, new object[] { red, other, other });
                Assert.True(tif.WriteScanline(new byte[] { 0, 1 }, 0));
            }

            data.Position = 0;
            using (Tiff tif = Tiff.ClientOpen("palette", "r", null, stream, new ThrowingHandler()))
            {
                FieldValue[] map = tif.GetField(TiffTag.COLORMAP);
                Assert.Equal(256, ((ushort[])map[0].Value).Length);
                Assert.Equal(0xFF00, ((ushort[])map[0].Value)[0]);

                int[] raster = new int[2];
                Assert.True(tif.ReadRGBAImage(2, 1, raster));
                Assert.Equal(unchecked((int)0xFF0000FF), raster[0]);
                Assert.Equal(unchecked((int)0xFF808000), raster[1]);
            }

            var alpha = new TiffAlwaysOpenStream(new MemoryStream());
            using (Tiff tif = Tiff.ClientOpen("alpha", "w", null, alpha, new ThrowingHandler()))
            {
                tif.SetField(TiffTag.SAMPLESPERPIXEL, 4);
                tif.SetField(TiffTag.EXTRASAMPLES, 1, new short[] { (short)ExtraSample.ASSOCALPHA });
                FieldValue[] extra = tif.GetField(TiffTag.EXTRASAMPLES);
                Assert.Equal(1, extra[0].ToInt());
                Assert.Equal(new short[] { 1 }, (short[])extra[1].Value);
            }
        }

        [Fact]
        public void LibTiffErrorsReachTheHandler()
        {
            var data = new MemoryStream(new byte[] { 0x49, 0x49, 0x2A, 0x00, 0xFF, 0xFF, 0xFF, 0x7F });
            var garbage = new TiffAlwaysOpenStream(data);
            var recording = new RecordingHandler();
            Assert.Null(Tiff.ClientOpen("broken", "r", null, garbage, recording));
            Assert.NotEmpty(recording.Errors);

            // A handler that throws stops the call, as the library's own handler does.
            data.Position = 0;
            Assert.Throws<InvalidDataException>(() => Tiff.ClientOpen("broken", "r", null, garbage, new ThrowingHandler()));
        }
    }
}
