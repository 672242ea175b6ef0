/*
 * Each test builds a fresh PdfDocument, gets fonts through its AddFont overloads, AddFontFromFile
 * or a configured FontLoader, and checks the widths that TextMetrics reports. Each expected width
 * is a glyph advance from the font's own tables, scaled from font units to the asked size. The
 * subset test draws two lines with two fonts and saves the file. It then examines the file from
 * outside: qpdf checks its structure, pdffonts lists its fonts, pdftotext extracts its text and
 * TestFiles.Render renders its page. Last, glyphsWithOutlines reopens the file and reads the
 * embedded TrueType program back to find which glyph ids still hold outline data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Internal.Fonts;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using Xunit;

namespace Quaralix.Tests
{
    /// <summary>
    /// Fonts added to a document (installed, file, stream and built-in): their widths against the
    /// fonts' own metrics, and subset fonts written on save, checked with qpdf, pdffonts,
    /// pdftoppm and pdftotext. The TrueType fonts are those of fonts-liberation.
    /// </summary>
    public class CreatedFontTests
    {
        /// <summary>
        /// Every font path is this folder joined directly to a file name, so the trailing slash is
        /// needed.
        /// </summary>
        private const string LiberationFolder = "/usr/share/fonts/truetype/liberation/";

        // The width of the text at font size 1000, that is in glyph space.
        private static double width(PdfFont font, string text)
        {
            // The calculator takes the text and a missing-glyph mapper, here null. At size 1000
            // the result is the advance sum in thousandths of an em; for example 1479 units of a
            // 2048-unit em give 1479 * 1000 / 2048 = 722.17.
            return TextMetrics.CreateWidthCalculator(font, 1000)(text, null);
        }

        [Fact]
        public void InstalledFamilyIsFoundByNameAndStyle()
        {
            using (var doc = new PdfDocument())
            {
                // Only the first flag is set, and the name check below shows that it selects the
                // bold face.
                PdfFont bold = doc.AddFont("Liberation Sans", true, false, false, false);

                // hmtx of LiberationSans-Bold: A 1479, W 1933 of 2048 units per em.
                Assert.Equal((1479 + 1933) * 1000.0 / 2048, width(bold, "AW"), 6);
                // The name comes from the loaded face, not from the family string that was passed
                // in.
                Assert.Equal("LiberationSans-Bold", bold.Name);
                Assert.False(bold.IsBuiltIn());
                // A request that differs only in letter case returns the very same object, so
                // repeated requests share one font.
                Assert.Same(bold, doc.AddFont("liberation sans", true, false, false, false));
                // The regular face of the same family is a separate font with its own Id.
                Assert.NotEqual(bold.Id, doc.AddFont("Liberation Sans", false, false, false, false).Id);

                // An unknown family raises UnsupportedFontException and does not fall back to
                // another face.
                Assert.Throws<UnsupportedFontException>(() => doc.AddFont("No Such Family", false, false, false, false));
            }
        }

        [Fact]
        public void FontLoaderOfTheConfigurationGivesTheData()
        {
            PdfConfigurationOptions configuration = PdfConfigurationOptions.Create();
            configuration.FontLoader = new TestFiles.FileFontLoader(LiberationFolder + "LiberationSerif-Regular.ttf");
            using (var doc = new PdfDocument(configuration))
            {
                // The loader's file supplies the program, so the requested family name has no
                // effect on the face that is loaded.
                PdfFont font = doc.AddFont("Any Name", false, false, false, false);
                // The regular face's name has no style suffix, unlike "LiberationSans-Bold" above.
                Assert.Equal("LiberationSerif", font.Name);
            }
        }

        [Fact]
        public void FileAndStreamFontsMeasureWithTheirHmtx()
        {
            using (var doc = new PdfDocument())
            {
                PdfFont serif = doc.AddFontFromFile(LiberationFolder + "LiberationSerif-Regular.ttf");
                // T 1251, g 1024 of 2048.
                Assert.Equal((1251 + 1024) * 1000.0 / 2048, width(serif, "Tg"), 6);

                PdfFont mono;
                // The stream is disposed right after AddFont, yet the width is measured later, so
                // an added font must not need its source stream. At size 10, two x glyphs give 2 *
                // 1229 * 10 / 2048 ≈ 12.002.
                using (Stream stream = File.OpenRead(LiberationFolder + "LiberationMono-Bold.ttf"))
                    mono = doc.AddFont(stream);

                // x 1229 of 2048, at size 10.
                Assert.Equal(2 * 1229 * 10.0 / 2048, TextMetrics.CreateWidthCalculator(mono, 10)("xx", null), 6);

                // Twelve bytes that form no font program are refused with
                // UnsupportedFontException.
                using (Stream stream = new MemoryStream(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 }))
                    Assert.Throws<UnsupportedFontException>(() => doc.AddFont(stream));
            }
        }

        [Fact]
        public void BuiltInFontsMeasureWithTheirAfmWidths()
        {
            using (var doc = new PdfDocument())
            {
                PdfFont helvetica = doc.AddFont(PdfBuiltInFont.Helvetica);
                // AFM widths are already given in thousandths of an em, so the expected width
                // below is a plain sum with no scaling.
                Assert.True(helvetica.IsBuiltIn());
                // NimbusSans-Regular.afm: A 667, W 944.
                Assert.Equal(667 + 944, width(helvetica, "AW"), 6);

                // WinAnsi codes 128 and 147: Euro 500, quotedblleft 444 (NimbusRoman-Regular.afm).
                PdfFont times = doc.AddFont(PdfBuiltInFont.TimesRoman);
                // The string holds the Unicode Euro sign and left double quote, which must be
                // mapped to their WinAnsi codes before widths are looked up.
                Assert.Equal(500 + 444, width(times, "\u20AC\u201C"), 6);

                // A character outside WinAnsiEncoding has no glyph and is left out.
                Assert.Equal(667, width(helvetica, "A\u0416"), 6);
            }
        }

        [Fact]
        public void MissingGlyphsAreMeasuredAsTheMapperReplacesThem()
        {
            using (var doc = new PdfDocument())
            {
                PdfFont helvetica = doc.AddFont(PdfBuiltInFont.Helvetica);
                Func<string, PdfMissingGlyphMapper, double> calculator = TextMetrics.CreateWidthCalculator(helvetica, 1000);
                // With the mapper, the missing Cyrillic character measures as W, so the total
                // equals the width of "AW" (1611), not 667.
                Assert.Equal(667 + 944, calculator("A\u0416", new TestFiles.FixedGlyphMapper("W")), 6);
                // The two strings differ only in the order of the Latin and Hebrew letters. In
                // both cases the result follows whichever of them comes first after the digits.
                Assert.True(TextMetrics.IsLeftToRight("123 abc \u05D0"));
                Assert.False(TextMetrics.IsLeftToRight("123 \u05D0 abc"));
            }
        }

        [Fact]
        public void SubsetFontKeepsUsedGlyphsAndItsTextRendersAndExtracts()
        {
            string path = TestFiles.TempPath("CreatedFontTests", "subset.pdf");
            int[] usedGlyphs = { 0, 43, 72, 79, 82 }; // .notdef, H, e, l, o in LiberationSans-Regular
            using (var doc = new PdfDocument())
            {
                PdfFont sans = doc.AddFont("Liberation Sans", false, false, false, false);
                // This is called before anything is drawn; the outline check below shows that only
                // the glyphs drawn before Save keep data.
                sans.RemoveUnusedGlyphs();
                // A new document already has one page, so Pages[0] exists without a call to
                // AddPage.
                PdfCanvas canvas = doc.Pages[0].Canvas;
                canvas.Font = sans;
                canvas.FontSize = 40;
                canvas.TextPosition = new PdfPoint(20, 20);
                canvas.DrawString("Hello", null);

                // FontSize stays 40 for the second line; only the font and the position change.
                canvas.Font = doc.AddFont(PdfBuiltInFont.TimesBold);
                canvas.TextPosition = new PdfPoint(20, 100);
                // ö has a WinAnsi code, so the non-embedded Times-Bold can show it.
                canvas.DrawString("W\u00F6rld", null);
                doc.Save(path);
            }

            TestFiles.Qpdf("--check " + path);
            string fonts = TestFiles.Tool("pdffonts", path);
            // The pdffonts columns after the encoding are emb, sub and uni. The subset font is a
            // Type0 font over a CID TrueType font with a six-letter tag, and it has a ToUnicode
            // map that lets pdftotext give back "Hello".
            Assert.Matches(@"[A-Z]{6}\+LiberationSans\s+CID TrueType\s+Identity-H\s+yes yes yes", fonts);
            // The built-in font is written neither embedded nor subset.
            Assert.Matches(@"Times-Bold\s+Type 1\s+WinAnsi\s+no\s+no", fonts);

            string text = TestFiles.Tool("pdftotext", "-layout " + path + " -");
            Assert.Contains("Hello", text);
            Assert.Contains("W\u00F6rld", text);

            // Every glyph of the program other than these five has zero-length glyph data.
            Assert.Equal(usedGlyphs, glyphsWithOutlines(path));

            using (Bitmap page = TestFiles.Render(path))
            {
                // The 40-point text lies between y 20 and 60 from the top of the page.
                Assert.True(TestFiles.DarkPixels(page, 20, 20, 100, 40) > 100);
                // The second line, drawn in the built-in font, must render too.
                Assert.True(TestFiles.DarkPixels(page, 20, 100, 100, 40) > 100);
                // A region further down must have no dark pixel at all, so nothing is drawn
                // outside the two lines.
                Assert.Equal(0, TestFiles.DarkPixels(page, 20, 200, 200, 100));
            }
        }

        // The glyphs that have outlines in the embedded TrueType program of the saved document.
        private static int[] glyphsWithOutlines(string path)
        {
            // The saved file is read back as an ordinary document to get at its raw objects.
            using (var doc = new PdfDocument(path))
            {
                var core = doc.InternalDocument;
                // Object numbers are probed from 1 to 999, so a program stored under a higher
                // number would not be found.
                for (int number = 1; number < 1000; number++)
                {
                    if (!core.HasObjectWithNumber(number))
                        continue;

                    PdfStreamImpl stream = core.GetObject(number) as PdfStreamImpl;
                    // Length1 is carried by embedded font program streams. In this file only the
                    // TrueType program has one, because Times-Bold is not embedded.
                    if (stream == null || !stream.ContainsKey("Length1"))
                        continue;

                    var data = new MemoryStream();
                    // GetDecodedStream removes the stream's filters, so TrueTypeFont.Load gets the
                    // bare program bytes.
                    stream.GetDecodedStream(core).CopyTo(data);
                    TrueTypeFont font = TrueTypeFont.Load(data.ToArray());
                    var glyphs = new List<int>();
                    for (int gid = 0; gid < font.NumGlyphs; gid++)
                    {
                        // Glyphs with empty data have no outline and are left out of the result.
                        if (font.GetGlyphData(gid).Length > 0)
                            glyphs.Add(gid);
                    }

                    // The first matching stream decides the result; later objects are not
                    // examined.
                    return glyphs.ToArray();
                }
            }

            // This is reached only when no stream under number 1000 has Length1.
            throw new InvalidOperationException("No embedded TrueType program.");
        }
    }
}
