using System.Drawing;
using System.IO;
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Gdi;
using BitMiracle.Quaralix.Pdf.Layout;
using Xunit;

namespace Quaralix.Tests
{
    /// <summary>
    /// Rules of drawing on pages, through the canvas, the layout add-on and the GDI+ add-on: an
    /// opacity that does not change needs no transparency (the version asked stays), a rectangle
    /// of negative size is drawn like the same rectangle given from its other corner, and fonts
    /// added with underline or strikeout draw their lines.
    /// </summary>
    public class OpacityShapeAndTextLineTests
    {
        [Fact]
        public void OpaqueDrawingKeepsTheVersionAsked()
        {
            // The layout sets the opacity of each text run, 100 by default; an opacity that does
            // not change needs no transparency, so the document stays at PDF 1.3.
            string path = TestFiles.TempPath("OpacityShapeAndTextLineTests", "version.pdf");
            PdfDocumentBuilder.Create().Version(PdfVersion.Pdf13).Generate(path, document =>
                document.Pages(page => page.Content().Border(b => b.Thickness(1)).Text("Opaque")));

            Assert.Contains("PDF Version: 1.3", TestFiles.Qpdf("--check " + path));
        }

        [Fact]
        public void RoundedRectangleOfNegativeSizeIsRounded()
        {
            string path = TestFiles.TempPath("OpacityShapeAndTextLineTests", "rounded.pdf");
            using (var doc = new PdfDocument())
            {
                doc.Pages[0].Canvas.DrawRectangle(new PdfRectangle(100, 100, -50, -50), 10, PdfDrawMode.Fill);
                doc.Save(path);
            }

            using (Bitmap page = TestFiles.Render(path))
            {
                Assert.Equal(0, TestFiles.DarkPixels(page, 50, 50, 2, 2));
                Assert.Equal(0, TestFiles.DarkPixels(page, 44, 44, 4, 4));
                Assert.Equal(4, TestFiles.DarkPixels(page, 74, 74, 2, 2));
            }
        }

        [Fact]
        public void UnderlineAndStrikeoutFontsDrawTheirLines()
        {
            string path = TestFiles.TempPath("OpacityShapeAndTextLineTests", "lines.pdf");
            using (var doc = new PdfDocument())
            {
                PdfCanvas canvas = doc.Pages[0].Canvas;
                canvas.FontSize = 40;
                canvas.Font = doc.AddFont("Liberation Sans", FontStyle.Underline);
                canvas.TextPosition = new PdfPoint(10, 10);
                canvas.DrawString("x      x", null);
                canvas.Font = doc.AddFont("Liberation Sans", FontStyle.Strikeout);
                canvas.TextPosition = new PdfPoint(10, 100);
                canvas.DrawString("x      x", null);
                doc.Save(path);
            }

            // Between the letters there are only spaces: what is dark there is the line, below
            // the baseline for the underline and across the middle for the strikeout.
            using (Bitmap page = TestFiles.Render(path))
            {
                Assert.True(TestFiles.DarkPixels(page, 40, 48, 40, 10) > 0);
                Assert.Equal(0, TestFiles.DarkPixels(page, 40, 10, 40, 36));
                Assert.True(TestFiles.DarkPixels(page, 40, 115, 40, 20) > 0);
                Assert.Equal(0, TestFiles.DarkPixels(page, 40, 138, 40, 12));
            }
        }
    }
}
