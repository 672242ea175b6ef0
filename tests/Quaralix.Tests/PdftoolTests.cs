/*
 * Tests the shipped pdftool executable and the optimization it performs. The executable runs under
 * mono with bad arguments, where it should print its usage line, and with a real input, where it
 * should stop at the licence check. The optimization is rebuilt through the library. The "Optimize
 * images" sample is extracted, compiled and run on a generated page. Font merging, unembedding and
 * a Creator value are then applied, and qpdf and the poppler tools inspect the result. The helpers
 * below the tests build that page from checkerboard bitmaps and a TrueType font program.
 */
using System;
using System.CodeDom.Compiler;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;

using BitMiracle.Common.SampleBrowser;
using BitMiracle.Quaralix.Pdf;
using Microsoft.CSharp;
using Xunit;

namespace Quaralix.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel with each other.
    /// </summary>
    [Collection("Samples")]
    public class PdftoolTests
    {
        private const string Usage = "--source <source_file_name.pdf> --out <out_file_name_pdf> --password <owner_password_for_source_file>";

        /// <summary>
        /// Each case lacks --source or --out, repeats an option without a value, or has a stray
        /// word. The test expects the usage line and exit code 0 in every case.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("--source in.pdf --out out.pdf --out")]
        [InlineData("--source in.pdf --password x y")]
        [InlineData("--out out.pdf --password secret")]
        public void WrongOrMissingArgumentsPrintTheUsageLine(string args)
        {
            string output = runPdftool(args, out int exitCode);
            // Trim drops the trailing newline the tool prints after the usage line.
            Assert.Equal(Usage, output.Trim());
            Assert.Equal(0, exitCode);
        }

        [Fact]
        public void ShippedToolStopsAtTheLicenceCheck()
        {
            string source = TestFiles.TempPath("pdftool", "in.pdf");
            // qpdf --empty writes a valid PDF with no pages, so the tool gets past argument
            // parsing.
            TestFiles.Qpdf("--empty " + source);
            string result = TestFiles.TempPath("pdftool", "out.pdf");

            // No --password is given, so the only thing that can stop the tool is the licence
            // check, which must not leave an output file behind.
            string output = runPdftool("--source " + source + " --out " + result, out int exitCode);
            Assert.NotEqual(0, exitCode);
            Assert.Contains("The license key is not valid.", output);
            Assert.False(File.Exists(result));
        }

        [Fact]
        public void OptimizingRecompressesResizesAndMergesByTheToolsRules()
        {
            // The images go through the sample "Optimize images", which makes the tool's image
            // calls; the font and Creator calls follow here, as the tool makes them.
            string folder = Path.GetDirectoryName(TestFiles.TempPath("pdftool-optimize", "x"));
            // Extraction writes the sample sources and their "Sample Data" folder under the temp
            // folder. The next step overwrites sample.pdf with the generated document.
            using (var extractor = new SampleExtractor())
                extractor.ExtractSamples(folder);

            string source = Path.Combine(folder, "Sample Data", "sample.pdf");
            File.WriteAllBytes(source, sourceDocument());
            string sample = File.ReadAllText(Path.Combine(folder, "OptimizeImages", "OptimizeImages.cs"));
            // The sample is compiled from its source and run. It writes OptimizeImages.pdf into
            // the same folder, which is opened below.
            CompilerErrorCollection errors = new SampleRunner(folder).Run<CSharpCodeProvider>(sample, "OptimizeImages");
            Assert.False(errors.HasErrors);

            string result = Path.Combine(folder, "optimized.pdf");
            using (var doc = new PdfDocument(Path.Combine(folder, "OptimizeImages.pdf")))
            {
                doc.Info.Creator = "Optimizer test";
                // This merges the two identical embedded LiberationSans copies, which the
                // single-line pdffonts check below relies on.
                doc.ReplaceDuplicateFonts();
                foreach (PdfFont font in doc.GetFonts())
                {
                    // The source only has Arial, so only it is unembedded here.
                    if (font.Name == "Arial" || font.Name == "Verdana")
                        font.Unembed();
                }

                doc.Save(result);
            }

            TestFiles.Qpdf("--check " + result);
            Assert.True(new FileInfo(result).Length < new FileInfo(source).Length);
            // pdfimages -list prints two header lines. Skipping page, num and type and taking
            // seven columns leaves width, height, colour, components, bpc, encoding and
            // interpolate.
            string[] images = TestFiles.Tool("pdfimages", "-list " + result).Split('\n').Skip(2)
                .Where(line => line.Trim().Length > 0)
                .Select(line => string.Join(" ", line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Skip(3).Take(7)))
                .ToArray();
            // Rows follow drawing order: the LZW image first, then the seven placed images. Those
            // shown at 60 pt keep their 40 pixels, those shown at 20 pt come out at 20 pixels, and
            // the 6-pixel image stays 6.
            Assert.Equal(new[]
            {
                "20 20 rgb 3 8 jpeg no",
                "40 40 gray 1 1 ccitt no",
                "40 40 rgb 3 8 jpx no",
                "40 40 rgb 3 8 jpeg no",
                "20 20 rgb 3 8 jpeg no",
                "20 20 rgb 3 8 image no",
                "20 20 gray 1 1 ccitt no",
                "6 6 rgb 3 8 image no",
            }, images);

            string fonts = TestFiles.Tool("pdffonts", result);
            Assert.Single(fonts.Split('\n'), line => line.Contains("LiberationSans"));
            Assert.Contains("Arial", fonts);
            Assert.DoesNotContain("yes yes", fonts.Split('\n').First(line => line.StartsWith("Arial")));
            Assert.Contains("Optimizer test", TestFiles.Tool("pdfinfo", result));
            using (Bitmap page = TestFiles.Render(result))
            {
                // Two pixels of the rendered page must be black and white, so the first drawn
                // image must still render after optimization.
                Assert.Equal(Color.FromArgb(0, 0, 0), page.GetPixel(5, 5));
                Assert.Equal(Color.FromArgb(255, 255, 255), page.GetPixel(20, 5));
            }
        }

        /// <summary>
        /// A page with two equal embedded fonts and an embedded Arial, and an image of each kind
        /// the rules tell apart, shown larger (60 pt) or smaller (20 pt) than its 40 pixels.
        /// </summary>
        private static byte[] sourceDocument()
        {
            // The same font program is embedded three times: twice under one subset name and once
            // named Arial.
            byte[] program = File.ReadAllBytes("/usr/share/fonts/truetype/liberation/LiberationSans-Regular.ttf");
            // An LZW colour image shown at 20 pt, drawn first.
            byte[] red = Enumerable.Range(0, 40 * 40 * 3).Select(i => (byte)(i % 3 == 0 ? 255 : 0)).ToArray();
            // The resources point at objects 5, 8 and 11, the numbers given to TrueTypeFont, and
            // at 14 for the image stream appended after them. The content draws that image at
            // 20×20 pt and then one text run in each font.
            byte[] fontPage = TestFiles.OnePagePdf(400, 300, "<< /Font << /F1 5 0 R /F2 8 0 R /F3 11 0 R >> /XObject << /Lz 14 0 R >> >>",
                "q 20 0 0 20 300 60 cm /Lz Do Q BT /F1 12 Tf 20 300 Td (One) Tj /F2 12 Tf (Two) Tj /F3 12 Tf (Three) Tj ET", "",
                TestFiles.TrueTypeFont(5, "ABCDEF+LiberationSans", program)
                    .Concat(TestFiles.TrueTypeFont(8, "ABCDEF+LiberationSans", program))
                    .Concat(TestFiles.TrueTypeFont(11, "Arial", program))
                    .Concat(new[] { TestFiles.Stream("/Type /XObject /Subtype /Image /Width 40 /Height 40 /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /LZWDecode", TestFiles.LzwEncode(red, 1)) }).ToArray());

            var output = new MemoryStream();
            using (var doc = new PdfDocument(new MemoryStream(fontPage)))
            {
                PdfCanvas canvas = doc.Pages[0].Canvas;
                // This image is recompressed to CCITT Group 4 before saving, so the source already
                // holds one fax-encoded image.
                PdfImage group4 = doc.AddImage(encoded(checkers(40, 8, PixelFormat.Format1bppIndexed), ImageFormat.Png));
                group4.RecompressWithGroup4Fax();
                PdfImage[] shown =
                {
                    doc.AddImage(encoded(checkers(40, 10, PixelFormat.Format1bppIndexed), ImageFormat.Png)),
                    doc.AddImage(encoded(checkers(40, 10, PixelFormat.Format24bppRgb), ImageFormat.Png)),
                    doc.AddImage(encoded(checkers(40, 10, PixelFormat.Format24bppRgb), ImageFormat.Jpeg)),
                    doc.AddImage(encoded(checkers(40, 5, PixelFormat.Format24bppRgb), ImageFormat.Png)),
                    doc.AddImage(encoded(checkers(40, 10, PixelFormat.Format8bppIndexed), ImageFormat.Png)),
                    group4,
                    doc.AddImage(encoded(checkers(6, 2, PixelFormat.Format24bppRgb), ImageFormat.Png)),
                };
                // The sizes are in points, one per entry of shown, and each image is placed 70 pt
                // right of the previous one.
                double[] sizes = { 60, 60, 60, 20, 20, 20, 60 };
                for (int i = 0; i < shown.Length; i++)
                {
                    canvas.DrawImage(shown[i], i * 70, 0, sizes[i], sizes[i], 0);
                }

                doc.Save(output);
            }

            return output.ToArray();
        }

        /// <summary>
        /// Black and white squares of the given size; an indexed format gets black and white
        /// (1 bpp) or a grey ramp (8 bpp) as its palette.
        /// </summary>
        private static Bitmap checkers(int size, int square, PixelFormat format)
        {
            var bitmap = new Bitmap(size, size, format);
            // A new 8 bpp bitmap gets a grey ramp, so index 255 is white and 0 is black. The 1 bpp
            // format keeps its black and white palette.
            if (format == PixelFormat.Format8bppIndexed)
            {
                ColorPalette palette = bitmap.Palette;
                for (int i = 0; i < 256; i++)
                    palette.Entries[i] = Color.FromArgb(i, i, i);

                bitmap.Palette = palette;
            }

            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, size, size), ImageLockMode.WriteOnly, format);
            // The buffer starts zeroed, so every pixel is black until a white one is written.
            var bytes = new byte[data.Stride * size];
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Squares alternate by parity. With square 10, x=15 and y=3 give 1+0=1, which
                    // is odd, so the pixel is white.
                    bool white = ((x / square) + (y / square)) % 2 == 1;
                    if (format == PixelFormat.Format1bppIndexed)
                        bytes[y * data.Stride + x / 8] |= (byte)(white ? 0x80 >> (x % 8) : 0);
                    else if (format == PixelFormat.Format8bppIndexed)
                        bytes[y * data.Stride + x] = (byte)(white ? 255 : 0);
                    else
                        bytes[y * data.Stride + x * 3] = bytes[y * data.Stride + x * 3 + 1] = bytes[y * data.Stride + x * 3 + 2] = (byte)(white ? 255 : 0);
                }
            }

            // The whole buffer is copied, row padding included, because rows were laid out at
            // data.Stride.
            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
            bitmap.UnlockBits(data);
            return bitmap;
        }

        private static Stream encoded(Bitmap bitmap, ImageFormat format)
        {
            // The bitmap is disposed once encoded, and only the encoded bytes live on in the
            // returned stream.
            using (bitmap)
                return new MemoryStream(TestFiles.Encode(bitmap, format));
        }

        private static string runPdftool(string args, out int exitCode)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pdftool.exe");
            string output;
            string errors;
            // The executable path is quoted so that a base directory with spaces stays one
            // argument to mono.
            exitCode = TestFiles.RunProgram("mono", "\"" + exe + "\" " + args, out output, out errors);
            // Standard output and error are joined, so the checks find a message on either stream.
            return output + errors;
        }
    }
}
