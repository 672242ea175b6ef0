/*
 * Tests that draw on PDF pages through PdfCanvas and then check the saved file from outside. Each
 * test hands a drawing callback to save, which opens a new document or one read from bytes, runs
 * the callback, writes the file to a temporary path and runs qpdf --check on it. The tests give
 * positions from the page's top left with y growing down. They check the PDF's own bottom-up
 * coordinates in qpdf's JSON, pixels of a rendering read with the same top-down coordinates, and
 * text or fonts reported by pdftotext and pdffonts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using BitMiracle.Quaralix.Pdf;
using Xunit;

namespace Quaralix.Tests
{
    /// <summary>
    /// Drawing on pages through PdfCanvas: the PDFs are checked with qpdf, rendered with
    /// pdftoppm and read back with pdftotext.
    /// </summary>
    public class CanvasTests
    {
        [Fact]
        public void ShapesAreDrawnFromTheTopLeftCorner()
        {
            string path = save("shapes", doc =>
            {
                PdfCanvas canvas = doc.Pages[0].Canvas;
                canvas.Pen.Width = 4;
                // The red 4-wide line runs along y = 10 from x 10 to 190, so pixel (100, 10) lies
                // on it.
                canvas.Pen.Color = new PdfRgbColor(255, 0, 0);
                canvas.CurrentPosition = new PdfPoint(10, 10);
                canvas.DrawLineTo(new PdfPoint(190, 10));

                canvas.Pen.DashPattern = new PdfDashPattern(new double[] { 6, 3 }, 0);
                canvas.DrawRectangle(new PdfRectangle(10, 30, 80, 40), 0, PdfDrawMode.Stroke);

                canvas.Brush.Color = new PdfRgbColor(0, 0, 255);
                // The filled box covers x 110..190 and y 30..70. Pixel (150, 50) is inside it and
                // (150, 90) is below it.
                canvas.DrawRectangle(new PdfRectangle(110, 30, 80, 40), 0, PdfDrawMode.Fill);

                // A rounded corner leaves the page's corner of its box unpainted.
                canvas.DrawRectangle(new PdfRectangle(10, 100, 80, 80), 30, PdfDrawMode.Fill);
            });

            using (Bitmap page = TestFiles.Render(path))
            {
                assertColor(Color.Red, page.GetPixel(100, 10));
                assertColor(Color.Blue, page.GetPixel(150, 50));
                assertColor(Color.White, page.GetPixel(150, 90));
                assertColor(Color.Blue, page.GetPixel(50, 140));
                // The brush is still blue. Pixel (50, 140) is the middle of the box 10..90 by
                // 100..180, and (13, 103) lies 3 from the corner, outside an arc of radius 30.
                assertColor(Color.White, page.GetPixel(13, 103));
            }

            Assert.Contains("[6 3] 0 d", TestFiles.QdfText(path));
        }

        [Fact]
        public void OpacityGoesThroughAnExtGState()
        {
            string path = save("opacity", doc =>
            {
                PdfCanvas canvas = doc.Pages[0].Canvas;
                canvas.Brush.Color = new PdfRgbColor(0, 0, 255);
                canvas.Brush.Opacity = 50;
                canvas.DrawRectangle(new PdfRectangle(0, 0, 100, 100), 0, PdfDrawMode.Fill);
            });

            using (Bitmap page = TestFiles.Render(path))
            {
                Color c = page.GetPixel(50, 50);
                // Blue at opacity 50 over white gives about 255 * 0.5 = 128 of red, so the range
                // leaves room for the renderer's rounding while blue stays full.
                Assert.InRange(c.R, 110, 145);
                Assert.Equal(255, c.B);
            }

            string json = TestFiles.Qpdf("--json " + path);
            Assert.Matches("\"/ca\":\\s*0\\.5", json);
            Assert.Contains("%PDF-1.4", File.ReadAllText(path).Substring(0, 8));
        }

        [Fact]
        public void ImageIsTurnedAboutItsTopLeftCorner()
        {
            string image = TestFiles.TempPath("canvas", "image.png");
            using (var bitmap = new Bitmap(4, 2))
                bitmap.Save(image, ImageFormat.Png);

            string path = save("image", doc =>
            {
                PdfPage page = doc.Pages[0];
                page.Width = 300;
                page.Height = 200;
                page.Canvas.TranslateTransform(5, 5);
                // After the translation of (5, 5), the corner at (95, 45) lands on (100, 50) from
                // the top left of the 300 by 200 page.
                page.Canvas.DrawImage(doc.AddImage(image), 95, 45, 80, 40, 90);
            });

            using (var doc = new PdfDocument(path))
            {
                // Turned clockwise on the page, the image hangs to the left of its corner
                // (100, 50 from the top left), which is (100, 150) in PDF space.
                PdfRectangle bounds = doc.Pages[0].GetPaintedImages()[0].Bounds;
                // Turned 90 degrees, the image's 80 width runs down and its 40 height runs left.
                // It covers x 100 - 40 = 60 to 100 and y 50 to 130 from the top, so bottom-up it
                // starts at 200 - 130 = 70, is 40 wide and is 80 high.
                Assert.Equal(60, bounds.X, 3);
                Assert.Equal(70, bounds.Y, 3);
                Assert.Equal(40, bounds.Width, 3);
                Assert.Equal(80, bounds.Height, 3);
            }
        }

        [Fact]
        public void LinksPointWhereAsked()
        {
            string path = save("links", doc =>
            {
                PdfPage first = doc.Pages[0];
                first.Width = 400;
                first.Height = 300;
                first.AddHyperlink(new PdfRectangle(10, 30, 100, 50), new Uri("https://example.com/a"));

                PdfPage second = doc.AddPage();
                first.AddActionArea(new PdfRectangle(130, 30, 100, -50), doc.CreateGoToPageAction(1, 100));
            });

            // Removing all whitespace turns a reference such as "3 0 R" into "30R", which the
            // patterns below expect.
            string json = Regex.Replace(TestFiles.Qpdf("--json " + path), "\\s+", "");
            // On the 300-high page, the box from y 30 to 80 from the top becomes 300 - 80 = 220 to
            // 300 - 30 = 270.
            Assert.Contains("\"/Rect\":[10,220,110,270]", json);
            // qpdf's JSON writes text strings with the "u:" prefix.
            Assert.Contains("\"/URI\":\"u:https://example.com/a\"", json);
            // The negative height makes the second area run from y 30 up to -20 from the top,
            // which is 270 to 320 bottom-up. The rectangle is expected with its corners in that
            // order.
            Assert.Contains("\"/Rect\":[130,270,230,320]", json);

            // The destination is the second page, with y = 100 from its top (300 high) at the top.
            Match second = Regex.Match(json, "\"/Kids\":\\[\"[0-9]+0R\",\"([0-9]+0R)\"\\]");
            // The pattern takes the second of exactly two page references, the page that page
            // index 1 of the go-to action points to.
            Assert.True(second.Success, json);
            Assert.Contains("\"/D\":[\"" + second.Groups[1].Value + "\",\"/XYZ\",null,200,null]", json);
        }

        [Fact]
        public void DrawingOnAReadPageKeepsItsContent()
        {
            byte[] first;
            using (var doc = new PdfDocument())
            {
                // The first rectangle is filled with the brush the document starts with, which the
                // pixel check expects to be black, and sits at y 10..60.
                doc.Pages[0].Canvas.TranslateTransform(0, 10);
                doc.Pages[0].Canvas.DrawRectangle(new PdfRectangle(0, 0, 50, 50), 0, PdfDrawMode.Fill);
                var stream = new MemoryStream();
                doc.Save(stream);
                first = stream.ToArray();
            }

            string path = save("existing", doc =>
            {
                PdfCanvas canvas = doc.Pages[0].Canvas;
                canvas.Brush.Color = new PdfRgbColor(255, 0, 0);
                canvas.DrawRectangle(new PdfRectangle(100, 0, 50, 50), 0, PdfDrawMode.Fill);
            }, first);

            using (Bitmap page = TestFiles.Render(path))
            {
                // The translation of the read content does not reach the new drawing.
                assertColor(Color.Black, page.GetPixel(25, 35));
                // Had the read translation carried over, the red box would sit at y 10..60,
                // leaving (125, 5) white and painting (125, 55) red.
                assertColor(Color.Red, page.GetPixel(125, 5));
                assertColor(Color.White, page.GetPixel(125, 55));
            }

            // Resources inherited from the page tree, with the font dictionary given by
            // reference, still serve the read text once the page gets its own.
            var inherited = new StringBuilder("%PDF-1.4\n");
            // Page 3 has no /Resources of its own and takes them from its parent, node 2. /Size 7
            // is one more than the highest object number, 6.
            TestFiles.AppendSection(inherited, new SortedDictionary<int, string>
            {
                { 1, "<< /Type /Catalog /Pages 2 0 R >>" },
                { 2, "<< /Type /Pages /Kids [3 0 R] /Count 1 /MediaBox [0 0 200 100] /Resources << /Font 5 0 R >> >>" },
                { 3, "<< /Type /Page /Parent 2 0 R /Contents 4 0 R >>" },
                { 4, TestFiles.Stream("", "BT /F1 24 Tf 10 50 Td (Hello) Tj ET") },
                { 5, "<< /F1 6 0 R >>" },
                { 6, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" },
            }, "<< /Size 7 /Root 1 0 R >>");
            path = save("inherited", doc =>
            {
                PdfCanvas canvas = doc.Pages[0].Canvas;
                canvas.Font = doc.AddFont(PdfBuiltInFont.Courier);
                canvas.DrawString("Added", null);
            }, Encoding.ASCII.GetBytes(inherited.ToString()));
            // pdffonts must still list the inherited Helvetica next to the added Courier.
            Assert.Contains("Helvetica", TestFiles.Tool("pdffonts", path));
        }

        [Fact]
        public void TextIsDrawnBelowItsPositionInBuiltInAndEmbeddedFonts()
        {
            string path = save("text", doc =>
            {
                PdfCanvas canvas = doc.Pages[0].Canvas;
                canvas.Font = doc.AddFont(PdfBuiltInFont.Helvetica);
                canvas.FontSize = 100;
                canvas.TextPosition = new PdfPoint(0, 0);
                canvas.DrawString("H", null);

                canvas.FontSize = 12;
                canvas.TextPosition = new PdfPoint(10, 200);
                canvas.DrawString("Built-in", null);
                // For pdftotext to read "Built-in text" as one run, the second call has to go on
                // from where the first one ended.
                canvas.DrawString(" text", null);

                // An embedded TrueType font is loaded from this system path, which must exist on
                // the machine running the test, so that the Cyrillic letter can be drawn and read
                // back.
                canvas.Font = doc.AddFontFromFile("/usr/share/fonts/truetype/liberation/LiberationSerif-Regular.ttf");
                canvas.Brush.Opacity = 50;
                canvas.TextPosition = new PdfPoint(10, 250);
                canvas.DrawString("Embedded \u0416", null);
            });

            // The text position is the top-left corner of the text, not its baseline.
            using (Bitmap page = TestFiles.Render(path))
                assertColor(Color.Black, page.GetPixel(12, 40));

            string text = TestFiles.Tool("pdftotext", path + " -");
            Assert.Contains("Built-in text", text);
            Assert.Contains("Embedded \u0416", text);
        }

        [Fact]
        public void MissingGlyphsAreMappedOrLeftOut()
        {
            string path = save("missing", doc =>
            {
                PdfCanvas canvas = doc.Pages[0].Canvas;
                canvas.Font = doc.AddFont(PdfBuiltInFont.Helvetica);
                canvas.TextPosition = new PdfPoint(10, 10);
                // The default options drop the CJK character that Helvetica has no glyph for, so
                // the text reads "leftout".
                canvas.DrawString("left\u4e2dout", new PdfStringDrawingOptions());
                canvas.TextPosition = new PdfPoint(10, 50);
                // The mapper puts "?" in place of the missing glyph, giving "mapped?".
                canvas.DrawString("mapped\u4e2d", new PdfStringDrawingOptions { MissingGlyphHandler = new TestFiles.FixedGlyphMapper("?") });
            });

            string text = TestFiles.Tool("pdftotext", path + " -");
            Assert.Contains("leftout", text);
            Assert.Contains("mapped?", text);
        }

        private static string save(string name, Action<PdfDocument> draw, byte[] source = null)
        {
            string path = TestFiles.TempPath("canvas", name + ".pdf");
            // Each test works on Pages[0], which a new document is expected to have. Disposal
            // waits until after Save, and qpdf checks the file only once it is written and closed.
            using (var doc = source != null ? new PdfDocument(new MemoryStream(source)) : new PdfDocument())
            {
                draw(doc);
                doc.Save(path);
            }

            TestFiles.Qpdf("--check " + path);
            return path;
        }

        private static void assertColor(Color expected, Color actual)
        {
            TestFiles.AssertColor(expected, actual, 7);
        }
    }
}
