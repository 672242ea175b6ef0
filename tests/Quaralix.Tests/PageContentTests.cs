/*
 * Checks how page content is parsed and how images painted on a page are found and decoded. The
 * ContentStreamParser tests work on raw bytes and inspect each operator and its operands. The
 * other tests build a one-page file through pdf and open it in withPaintedImages. They then check
 * each PdfPaintedImage for its bounds, matrix, compression and decoded samples or RGB pixels.
 * Bounds are the unit square mapped through the current transformation matrix, in page units with
 * y growing upward. The hex helper turns two-digit hex text into bytes for the color space cases.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Pdf.Internal.PageOperations;
using BitMiracle.Quaralix.Pdf.Internal.Parsing;
using Xunit;

namespace Quaralix.Tests
{
    public class PageContentTests
    {
        // A 2 x 2 grey image (samples 0, 85, 170, 255), not compressed.
        private static readonly string GrayImage = TestFiles.Stream("/Type /XObject /Subtype /Image /Width 2 /Height 2 /ColorSpace /DeviceGray /BitsPerComponent 8", new byte[] { 0, 85, 170, 255 });

        /// <summary>
        /// A one-page 600 x 800 PDF (<see cref="TestFiles.OnePagePdf"/>) with the given resources
        /// and content; the extra objects are numbered from 5.
        /// </summary>
        private static byte[] pdf(string resources, string content, params string[] objects)
        {
            return TestFiles.OnePagePdf(600, 800, resources, content, "", objects);
        }

        /// <summary>
        /// Runs the check on the painted images of the page while the document is open (image
        /// data is read from it on use).
        /// </summary>
        private static void withPaintedImages(byte[] file, Action<IList<PdfPaintedImage>> check)
        {
            using (var doc = new PdfDocument(new MemoryStream(file)))
                check(doc.Pages[0].GetPaintedImages());
        }

        /// <summary>
        /// Compares each edge to 6 decimal places, because bounds come from floating-point matrix
        /// products.
        /// </summary>
        private static void assertBounds(PdfPaintedImage painted, double x, double y, double width, double height)
        {
            PdfRectangle bounds = painted.Bounds;
            Assert.Equal(x, bounds.X, 6);
            Assert.Equal(y, bounds.Y, 6);
            Assert.Equal(width, bounds.Width, 6);
            Assert.Equal(height, bounds.Height, 6);
        }

        [Fact]
        public void OperatorsAreReadWithTheirOperands()
        {
            // The content mixes a % comment ending at the newline, an escaped parenthesis inside a
            // string inside a TJ array, and an inline property dictionary for BDC.
            byte[] content = TestFiles.Latin1.GetBytes("q 1 0 0 1 5 5 cm [3 1] 0 d % note\n/F1 12 Tf [(a\\)b) -20 <41>] TJ /P << /MCID 0 >> BDC EMC Q");

            // Any parser message fails the test, so this content must parse without warnings. The
            // false argument leaves comments out of the list.
            List<PageOperation> operations = ContentStreamParser.Parse(new MemoryStream(content), false, message => Assert.Fail(message));
            Assert.Equal(new[] { "q", "cm", "d", "Tf", "TJ", "BDC", "EMC", "Q" }, operations.Select(o => o.Operator));
            Assert.Equal(new double[] { 1, 0, 0, 1, 5, 5 }, operations[1].GetNumbers(0, 6));
            // d takes the dash array [3 1] and the phase 0.
            Assert.Equal(2, operations[2].OperandCount);
            // The TJ array holds (a\)b), -20 and <41>. The escaped parenthesis does not end the
            // string.
            Assert.Equal(3, ((PdfArrayImpl)operations[4].GetOperand(0)).Count);
            Assert.True(operations[5].GetOperand(1).IsDictionary);

            // With comments kept, entry 3 sits between d and Tf and holds the text after the %
            // sign up to the end of the line.
            List<PageOperation> withComments = ContentStreamParser.Parse(new MemoryStream(content), true, null);
            Assert.Equal(" note", withComments[3].GetOperand(0).ToString());
        }

        [Fact]
        public void InlineImageDataEndsByItsLengthOrAtEI()
        {
            // Unfiltered data holding "EI" is read by its computed length; filtered data ends
            // at the EI token after whitespace.
            byte[] content = TestFiles.Latin1.GetBytes("BI /W 2 /H 2 /CS /G /BPC 8 ID \u0000EI\u00ff EI q BI /W 1 /H 1 /CS /RGB /BPC 8 /F /AHx ID 0a0b0c> EI Q");

            List<PageOperation> operations = ContentStreamParser.Parse(new MemoryStream(content), false, message => Assert.Fail(message));
            Assert.Equal(new[] { "BI", "q", "BI", "Q" }, operations.Select(o => o.Operator));
            var first = (InlineImageOperation)operations[0];
            // W 2 x H 2 with one component at 8 bits is 4 bytes. The data is taken as 00, E, I, FF
            // even though it holds EI, and the EI after it closes the image.
            Assert.Equal(new byte[] { 0, (byte)'E', (byte)'I', 255 }, first.Data);
            // The length of AHx-filtered data cannot be computed, so the data runs up to the EI
            // token. It is kept encoded, with its > end marker.
            Assert.Equal("0a0b0c>", TestFiles.Latin1.GetString(((InlineImageOperation)operations[2]).Data));
        }

        [Fact]
        public void BoundsFollowTheCtm()
        {
            // Direct, scaled and turned by 90 degrees, and the same image twice.
            string content = "q 100 0 0 50 10 20 cm /Im1 Do Q " +
                             "q 1 0 0 1 200 300 cm 0 1 -1 0 0 0 cm 50 0 0 100 0 0 cm /Im1 Do Q " +
                             "/Im1 Do";
            withPaintedImages(pdf("<< /XObject << /Im1 5 0 R >> >>", content, GrayImage), images =>
            {
                Assert.Equal(3, images.Count);
                assertBounds(images[0], 10, 20, 100, 50);
                // The matrix sends the unit square's corners to (200,300), (200,350), (100,300)
                // and (100,350). That gives bounds at 100,300 with width 100 and height 50.
                assertBounds(images[1], 100, 300, 100, 50);
                // After Q the CTM is the identity again, giving the 1 x 1 square at the origin.
                assertBounds(images[2], 0, 0, 1, 1);
                // Both paintings of object 5 share one PdfImage instance.
                Assert.Same(images[0].Image, images[1].Image);
                Assert.Equal(new PdfMatrix(0, 50, -100, 0, 200, 300), images[1].TransformationMatrix);
            });
        }

        [Fact]
        public void FormsApplyTheirMatrixAndResources()
        {
            // Page → form 5 (matrix scales by 2, own resources) → form 6 (moves by 10, no
            // resources: uses form 5's) → image 7. Form 6 ends with an unbalanced Q, which must
            // not undo the state of form 5; form 8 draws itself and stops.
            string outer = TestFiles.Stream("/Type /XObject /Subtype /Form /BBox [0 0 100 100] /Matrix [2 0 0 2 0 0] /Resources << /XObject << /Inner 6 0 R /Im 7 0 R >> >>",
                "/Inner Do 30 0 0 30 0 0 cm /Im Do");
            string inner = TestFiles.Stream("/Type /XObject /Subtype /Form /BBox [0 0 100 100] /Matrix [1 0 0 1 10 0]",
                "Q 20 0 0 10 0 0 cm /Im Do");
            string loop = TestFiles.Stream("/Type /XObject /Subtype /Form /BBox [0 0 1 1] /Resources << /XObject << /Self 8 0 R >> >>",
                "/Self Do");

            withPaintedImages(pdf("<< /XObject << /Outer 5 0 R /Loop 8 0 R >> >>",
                "q 1 0 0 1 100 100 cm /Outer Do Q /Loop Do", outer, inner, GrayImage, loop), images =>
            {
                // Form 8 drawing itself adds no image, so only the two images through form 5
                // count.
                Assert.Equal(2, images.Count);
                // Form 6's 20 x 10 image is moved by 10 and scaled by 2 to 40 x 20 at x 20, then
                // moved by the page's 100, giving 120,100,40,20.
                assertBounds(images[0], 120, 100, 40, 20);
                // Form 5's own 30 x 30 image, scaled by 2, is 60 x 60 at 100,100. Neither form 6's
                // translation nor its stray Q leaked into form 5's state.
                assertBounds(images[1], 100, 100, 60, 60);
            });
        }

        [Fact]
        public void InlineImagesArePaintedWithTheirProperties()
        {
            // The AHx data ff0000 00ff00 is two RGB pixels, red then green, mapped by the cm onto
            // 30 x 20 at (5,6).
            string content = "q 30 0 0 20 5 6 cm BI /W 2 /H 1 /CS /RGB /BPC 8 /F /AHx ID ff000000ff00> EI Q";
            withPaintedImages(pdf("<< >>", content), images =>
            {
                PdfPaintedImage painted = Assert.Single(images);
                assertBounds(painted, 5, 6, 30, 20);
                Assert.Equal(2, painted.Image.Width);
                Assert.Equal(3, painted.Image.ComponentCount);
                // An ASCIIHex filter alone counts as no compression, and the pixels come back
                // decoded.
                Assert.Equal(PdfImageCompression.None, painted.Image.Compression);
                Assert.Equal(new byte[] { 255, 0, 0, 0, 255, 0 }, painted.Image.InternalImage.GetRgbPixels());
            });
        }

        [Fact]
        public void CompressionComesFromTheFilters()
        {
            string dict = "/Type /XObject /Subtype /Image /Width 8 /Height 8 /ColorSpace /DeviceGray /BitsPerComponent 8 ";
            var filters = new[]
            {
                "/Filter /CCITTFaxDecode /DecodeParms << /K -1 /Columns 8 >>",
                "/Filter /CCITTFaxDecode",
                "/Filter [/ASCII85Decode /DCTDecode]",
                "/Filter /JPXDecode",
                "/Filter /LZWDecode",
                "/Filter [/ASCIIHexDecode /FlateDecode]",
                "/Filter /RunLengthDecode",
                "",
            };
            // Image i is object i + 5, named /I followed by i, and all are drawn in order, so the
            // painted images line up with the filter list.
            string xobjects = string.Join(" ", filters.Select((f, i) => "/I" + i + " " + (i + 5) + " 0 R"));
            string content = string.Join(" ", filters.Select((f, i) => "/I" + i + " Do"));

            withPaintedImages(pdf("<< /XObject << " + xobjects + " >> >>", content,
                filters.Select(f => TestFiles.Stream(dict + f, new byte[1])).ToArray()), images =>
            {
                // /K -1 gives Group 4, and with no DecodeParms the result is Group 3. In filter
                // chains the ASCII encodings are passed over and the other filter decides.
                Assert.Equal(new[]
                {
                    PdfImageCompression.Group4Fax, PdfImageCompression.Group3Fax, PdfImageCompression.Jpeg,
                    PdfImageCompression.Jpeg2000, PdfImageCompression.LZW, PdfImageCompression.Flate,
                    PdfImageCompression.RunLength, PdfImageCompression.None,
                }, images.Select(i => i.Image.Compression).ToArray());
            });
        }

        /// <summary>
        /// Supplies the dictionary tail, the encoded data and the expected decoded samples. In the
        /// RunLength case, length byte 1 copies the next 2 bytes, 252 repeats the next byte 257 −
        /// 252 = 5 times, and 128 ends the data.
        /// </summary>
        public static IEnumerable<object[]> EncodedSamples()
        {
            // Flate with the PNG Up predictor: 3 x 2 RGB, rows prefixed with their filter type.
            byte[] predicted = { 2, 10, 20, 30, 40, 50, 60, 70, 80, 90, 2, 1, 1, 1, 2, 2, 2, 3, 3, 3 };
            // Each row starts with type byte 2 (Up), which adds the byte above. Row one adds to
            // zeros and stays 10..90. Row two adds 1,1,1,2,2,2,3,3,3 to it, giving 11, 21, 31, 42
            // and so on.
            yield return new object[]
            {
                "/Width 3 /Height 2 /ColorSpace /DeviceRGB /Filter /FlateDecode /DecodeParms << /Predictor 12 /Colors 3 /Columns 3 >>",
                TestFiles.Zlib(predicted),
                new byte[] { 10, 20, 30, 40, 50, 60, 70, 80, 90, 11, 21, 31, 42, 52, 62, 73, 83, 93 },
            };

            // LZW, the example of the PDF specification.
            yield return new object[]
            {
                "/Width 10 /Height 1 /ColorSpace /DeviceGray /Filter /LZWDecode",
                new byte[] { 0x80, 0x0B, 0x60, 0x50, 0x22, 0x0C, 0x0C, 0x85, 0x01 },
                new byte[] { 45, 45, 45, 45, 45, 65, 45, 45, 45, 66 },
            };

            // RunLength: two literal bytes, five repeated, end of data.
            yield return new object[]
            {
                "/Width 7 /Height 1 /ColorSpace /DeviceGray /Filter /RunLengthDecode",
                new byte[] { 1, 7, 8, 252, 9, 128 },
                new byte[] { 7, 8, 9, 9, 9, 9, 9 },
            };
        }

        [Theory]
        [MemberData(nameof(EncodedSamples))]
        public void ImageSamplesDecodeThroughTheFilters(string dictionary, byte[] data, byte[] expected)
        {
            // The dictionary tail supplies size, color space and filter. GetSamples is compared
            // byte for byte with the decoded component values.
            string image = TestFiles.Stream("/Type /XObject /Subtype /Image /BitsPerComponent 8 " + dictionary, data);
            withPaintedImages(pdf("<< /XObject << /Im 5 0 R >> >>", "/Im Do", image),
                images => Assert.Equal(expected, Assert.Single(images).Image.InternalImage.GetSamples()));
        }

        /// <summary>
        /// Worked cases: CMYK 00ff0000 is full magenta, which is RGB ff00ff. Indexed at 1 bit reads
        /// 40 as the bits 0 and 1, picking ff0000 and 00ff00. The Separation tint ff is 1, which
        /// its function maps to C1, pure yellow, ffff00. Lab L ff is 100 with a and b near zero, so
        /// the result is white.
        /// </summary>
        [Theory]
        [InlineData("/DeviceGray", 8, "80", "808080")]
        [InlineData("/DeviceRGB", 8, "102030", "102030")]
        [InlineData("/DeviceCMYK", 8, "00ff0000", "ff00ff")]
        [InlineData("[/CalGray << /WhitePoint [0.9505 1 1.089] /Gamma 1 >>]", 8, "ff", "ffffff")]
        [InlineData("[/CalRGB << /WhitePoint [0.9505 1 1.089] >>]", 8, "ff8000", "ff8000")]
        [InlineData("[/Lab << /WhitePoint [0.9505 1 1.089] /Range [-128 127 -128 127] >>]", 8, "ff8080", "ffffff")]
        [InlineData("[/ICCBased 6 0 R]", 8, "0000ff", "0000ff")]
        [InlineData("[/Indexed /DeviceRGB 1 <ff0000 00ff00>]", 1, "40", "ff000000ff00")]
        [InlineData("[/Separation /Spot /DeviceCMYK << /FunctionType 2 /Domain [0 1] /C0 [0 0 0 0] /C1 [0 0 1 0] /N 1 >>]", 8, "ff", "ffff00")]
        [InlineData("[/DeviceN [/A /B] /DeviceGray 7 0 R]", 8, "0040", "404040")]
        public void ColorSpacesTurnSamplesIntoRgb(string colorSpace, int bitsPerComponent, string samples, string expected)
        {
            byte[] data = hex(samples);
            // Each expected RGB pixel takes 6 hex characters, so the Indexed case with 12
            // characters gives a width of 2.
            int width = expected.Length / 6;
            string image = TestFiles.Stream("/Type /XObject /Subtype /Image /Width " + width + " /Height 1 /ColorSpace " + colorSpace +
                " /BitsPerComponent " + bitsPerComponent, data);
            // Object 6 is an ICC profile stream with /N 3, /Alternate /DeviceRGB and no profile
            // bytes. The ICCBased case expects 0000ff unchanged.
            string profile = TestFiles.Stream("/N 3 /Alternate /DeviceRGB", new byte[0]);
            // Object 7 is the DeviceN tint transform. exch pop keeps the second input, so A = 00
            // and B = 40 give grey 40, that is 404040.
            string tintTransform = TestFiles.Stream("/FunctionType 4 /Domain [0 1 0 1] /Range [0 1]", "{ exch pop }");

            withPaintedImages(pdf("<< /XObject << /Im 5 0 R >> >>", "/Im Do", image, profile, tintTransform),
                images => Assert.Equal(hex(expected), Assert.Single(images).Image.InternalImage.GetRgbPixels()));
        }

        [Fact]
        public void MasksAndDecodeArrays()
        {
            // A 4 x 1 image with a stencil mask whose Decode array is inverted.
            string image = TestFiles.Stream("/Type /XObject /Subtype /Image /Width 4 /Height 1 /ColorSpace /DeviceGray /BitsPerComponent 2 /Decode [1 0] /Mask 6 0 R",
                new byte[] { 0x1B });
            string mask = TestFiles.Stream("/Type /XObject /Subtype /Image /Width 4 /Height 1 /ImageMask true /Decode [1 0]", new byte[] { 0x50 });

            withPaintedImages(pdf("<< /XObject << /Im 5 0 R >> >>", "/Im Do", image, mask), images =>
            {
                PdfImage result = Assert.Single(images).Image;
                Assert.Equal(2, result.BitsPerComponent);
                // 0x1B is 00 01 10 11, the samples 0 to 3. Decode [1 0] inverts them to 3, 2, 1,
                // 0, which scale to 255, 170, 85, 0.
                Assert.Equal(new byte[] { 255, 255, 255, 170, 170, 170, 85, 85, 85, 0, 0, 0 }, result.InternalImage.GetRgbPixels());
                Assert.True(result.Mask.IsMask);
                Assert.Equal(1, result.Mask.BitsPerComponent);
                // The mask byte 0x50 starts 0101. The inverted Decode turns these bits into 1, 0,
                // 1, 0, returned as white, black, white, black.
                Assert.Equal(new byte[] { 255, 255, 255, 0, 0, 0, 255, 255, 255, 0, 0, 0 }, result.Mask.InternalImage.GetRgbPixels());
            });
        }

        private static byte[] hex(string text)
        {
            // Two hex digits make one byte. Integer division drops an odd trailing digit.
            byte[] result = new byte[text.Length / 2];
            for (int i = 0; i < result.Length; i++)
                result[i] = Convert.ToByte(text.Substring(i * 2, 2), 16);

            return result;
        }
    }
}
