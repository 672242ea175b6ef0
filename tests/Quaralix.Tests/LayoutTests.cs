/*
 * Tests the fluent layout API by building documents with PdfDocumentBuilder and checking the
 * written PDFs with external tools. Each test passes a handler to generate, which writes to a
 * temporary file and runs a qpdf structure check. The test then reads the result through pdfTool
 * and TestFiles: text with pdftotext, fonts with pdffonts, images with pdfimages, metadata with
 * pdfinfo and raw objects with qpdf. The last two tests expect generation to fail with a
 * LayoutException, so they write to a MemoryStream and never reach those tools.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Layout;
using Xunit;

namespace Quaralix.Tests
{
    public class LayoutTests
    {
        /// <summary>
        /// Fixed path to the Liberation fonts, so the tests that load fonts by file or stream need
        /// these files to exist on the machine running them.
        /// </summary>
        private const string FontFolder = "/usr/share/fonts/truetype/liberation/";

        [Fact]
        public void GeneratesTextFontsImagesTableAndLinks()
        {
            // A tiny 4 by 2 teal PNG is written to disk so that document.Image can load an image
            // from a real file.
            string imagePath = TestFiles.TempPath("LayoutTests", "pixel.png");
            using (var bitmap = new System.Drawing.Bitmap(4, 2))
            {
                using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
                    graphics.Clear(System.Drawing.Color.Teal);

                bitmap.Save(imagePath, System.Drawing.Imaging.ImageFormat.Png);
            }

            string path = generate("job.pdf", PdfDocumentBuilder.Create(), document =>
            {
                // Fonts are supplied three ways: by file, by stream and by system family with
                // bold. The assertion on pdffonts below expects one embedded name for each, plus
                // Helvetica for the span left in the default style.
                TextStyle serif = document.TextStyleWithFont(new FileInfo(FontFolder + "LiberationSerif-Regular.ttf"));
                TextStyle mono = document.TextStyleWithFont(new MemoryStream(File.ReadAllBytes(FontFolder + "LiberationMono-Regular.ttf")));
                TextStyle sans = document.TextStyleWithFont(SystemFont.Family("Liberation Sans").Bold());
                Image image = document.Image(new FileInfo(imagePath));
                document.Pages(page =>
                {
                    page.Content().Padding(20).Column(column =>
                    {
                        column.Spacing(5);
                        column.Item().Text(text =>
                        {
                            text.Span("Built-in ");
                            text.Span("serif ").Style(serif);
                            text.Span("mono ").Style(mono);
                            text.Span("sans ").Style(sans.Underline());
                            text.Hyperlink("web", new Uri("https://example.com/"));
                            text.SectionLink(" to table", "table");
                        });
                        column.Item().Row(row =>
                        {
                            // Each content mode once; a width-fitted image sets its own height.
                            foreach (ImageContentMode mode in Enum.GetValues(typeof(ImageContentMode)))
                            {
                                // Every mode gets a bordered relative item. All items except the
                                // FitWidth one get a fixed height of 40, because a width-fitted
                                // image sets its own height.
                                LayoutContainer item = row.RelativeItem().Border(b => b.Thickness(1));
                                (mode == ImageContentMode.FitWidth ? item : item.Height(40)).Image(image, mode);
                            }
                        });
                        column.Item().Layers(layers =>
                        {
                            layers.PrimaryLayer().Background(new PdfRgbColor(200, 200, 200)).Text("under");
                            layers.Layer().AlignRight().Inlined(inline =>
                            {
                                inline.Spacing(20);
                                inline.Item().Text("in");
                                inline.Item().Text("line");
                            });
                        });
                        column.Item().LineHorizontal(1);
                        // The break pushes the table onto a second page, which is why the page
                        // count is 2 and the section link must point at page 2.
                        column.Item().PageBreak();
                        column.Item().Section("table").Table(table =>
                        {
                            table.ColumnsDefinition(columns => { columns.ConstantColumn(50); columns.RelativeColumn(); });
                            table.Header(header => { header.Cell().Text("No"); header.Cell().Text("Name"); });
                            table.Cell().Text("1");
                            table.Cell().Text("one");
                        });
                    });
                });
            });

            Assert.Equal(2, pageCount(path));
            Assert.Contains("Built-in serif mono sans web to table", pdfTool("pdftotext", "-f 1 -l 1", path));
            Assert.Matches(@"under\s+in\s+line", pdfTool("pdftotext", "-f 1 -l 1", path));
            string fonts = pdfTool("pdffonts", "", path);
            foreach (string font in new[] { "Helvetica", "LiberationSerif", "LiberationMono", "LiberationSans-Bold" })
                Assert.Contains(font, fonts);

            // The pattern counts pdfimages rows on page 1 whose type is image. The loop above
            // places one image per ImageContentMode value, so the expected 4 follows the number of
            // values in that enum.
            Assert.Equal(4, Regex.Matches(pdfTool("pdfimages", "-list", path), @"^\s+1\s+\d+\s+image\s", RegexOptions.Multiline).Count);

            // The hyperlink goes to its URI and the section link to the second page.
            string content = TestFiles.QdfText(path);
            Assert.Contains("/URI (https://example.com/)", content);
            // Output in qpdf's QDF form marks each page with a "%% Page N" comment followed by the
            // original object ID. The capture takes the object number of page 2 so the /D
            // destination can be checked against it.
            string secondPage = Regex.Match(content, @"%% Page 2\s+%% Original object ID: \d+ \d+\s+(\d+) 0 obj").Groups[1].Value;
            Assert.Matches(@"/D \[\s+" + secondPage + @" 0 R\s+/XYZ", content);
        }

        [Fact]
        public void SaveSettingsShowInOutput()
        {
            // The builder asks for PDF 1.7, owner and user passwords and a title. Each of these is
            // then read back from the encrypted file with the user password.
            var builder = PdfDocumentBuilder.Create()
                .Version(PdfVersion.Pdf17)
                .Encryption(new PdfEncryptionHandler("owner", "user"))
                .Info(info => info.Title = "Settings");
            string encrypted = generate("encrypted.pdf", builder, helloPage);

            // The check passes --password=user because generate skips the qpdf check for names
            // starting with "encrypted".
            string check = TestFiles.Qpdf("--check --password=user " + encrypted);
            Assert.Contains("PDF Version: 1.7", check);
            Assert.Contains("Supplied password is user password", check);
            Assert.Matches(@"Title:\s+Settings", pdfTool("pdfinfo", "-upw user", encrypted));

            // Linearization and object streams are each tested on their own builder. qpdf --check
            // reports linearization, and --show-xref lists "compressed" entries for objects held
            // in streams.
            string linearized = generate("linearized.pdf", PdfDocumentBuilder.Create().Linearize(), helloPage);
            Assert.Contains("File is linearized", TestFiles.Qpdf("--check " + linearized));

            string streams = generate("streams.pdf", PdfDocumentBuilder.Create().UseObjectStreams(), helloPage);
            Assert.Contains("compressed; stream", TestFiles.Qpdf("--show-xref " + streams));
        }

        [Fact]
        public void ProviderLoaderAndGlyphMapperAreUsed()
        {
            // CountingProvider counts the streams the builder requests. The font loader always
            // returns the Liberation Mono file, so asking for a family that does not exist must
            // still produce LiberationMono in the output.
            var provider = new CountingProvider();
            var mapper = new TestFiles.FixedGlyphMapper("?");
            var builder = PdfDocumentBuilder.Create()
                .StreamProvider(provider)
                .FontLoader(new TestFiles.FileFontLoader(FontFolder + "LiberationMono-Regular.ttf"))
                .MissingGlyphMapper(mapper);
            string path = generate("loaders.pdf", builder, document =>
            {
                TextStyle loaded = document.TextStyleWithFont(SystemFont.Family("No Such Family"));
                document.Pages(page =>
                {
                    page.Content().Column(column =>
                    {
                        column.Item().Text("loaded").Style(loaded);
                        // U+0416 is a Cyrillic letter set in the default style. The test expects
                        // the missing-glyph mapper to be called at least once while this text is
                        // generated.
                        column.Item().Text("\u0416");
                    });
                });
            });

            Assert.True(provider.Requests > 0);
            Assert.True(mapper.Calls > 0);
            Assert.Contains("LiberationMono", pdfTool("pdffonts", "", path));
        }

        [Fact]
        public void ContentFlowsOverPagesWithRepeatedHeaderAndPageNumbers()
        {
            // 150 repeats of the two-word phrase give 150 "wrapping" and 150 "words". That is why
            // the count across all pages below must be exactly 300.
            string words = string.Join(" ", Enumerable.Repeat("wrapping words", 150));
            string path = generate("paging.pdf", PdfDocumentBuilder.Create(), document =>
            {
                document.Pages(page =>
                {
                    // A 300 by 300 page with a margin of 20 leaves 260 points of width. The check
                    // that every extracted line is under 60 characters catches text that does not
                    // wrap.
                    page.Size(300, 300).Margin(20);
                    page.Footer().AlignCenter().Text(text =>
                    {
                        text.Span("page ");
                        // The current page number and the total are filled in on each page, so
                        // page 2 of 5 must read "page 2 of 5".
                        text.CurrentPageNumber();
                        text.Span(" of ");
                        text.TotalPages();
                    });
                    page.Content().Column(column =>
                    {
                        column.Item().Text(words);
                        column.Item().Table(table =>
                        {
                            table.ColumnsDefinition(columns => columns.RelativeColumn());
                            table.Header(header => header.Cell().Text("Header"));
                            for (int i = 0; i < 30; i++)
                                table.Cell().Text("row " + i);
                        });
                    });
                });
            });

            int pages = pageCount(path);
            // 150 repeats of the phrase plus a 30-row table cannot fit on fewer than four pages of
            // this size.
            Assert.True(pages >= 4);
            string all = string.Empty;
            for (int page = 1; page <= pages; page++)
            {
                string text = pdfTool("pdftotext", "-f " + page + " -l " + page, path);
                all += text;
                Assert.Contains("page " + page + " of " + pages, text);
                foreach (string line in text.Split('\n').Where(l => l.Length > 0))
                    Assert.True(line.Length < 60, "a line wider than the page: " + line);
            }

            // Every word is kept, and the table header opens each page the table is on.
            Assert.Equal(300, Regex.Matches(all, "wrapping|words").Count);
            Assert.Equal(30, Regex.Matches(all, @"row \d+").Count);
            // Counts the pages that show any table row; "Header" must occur the same number of
            // times, once per such page.
            int tablePages = Enumerable.Range(1, pages).Count(p => pdfTool("pdftotext", "-f " + p + " -l " + p, path).Contains("row "));
            Assert.Equal(tablePages, Regex.Matches(all, "Header").Count);
        }

        [Fact]
        public void TableCellsArePlacedAutomaticallyAndChecked()
        {
            string path = generate("cells.pdf", PdfDocumentBuilder.Create(), document =>
            {
                document.Pages(page =>
                {
                    page.Content().Table(table =>
                    {
                        table.ColumnsDefinition(columns => { columns.RelativeColumn(); columns.RelativeColumn(); });
                        // Cell positions count from zero. A takes row 0 across both columns, B
                        // takes row 1 column 0, and C takes column 1 of rows 1 and 2. D goes into
                        // the next free cell, row 2 column 0, and E into row 3 column 0, since row
                        // 2 column 1 is held by C. F is placed explicitly at row 3 column 1.
                        table.Cell(columnSpan: 2).Text("AAAA");
                        table.Cell().Text("BBBB");
                        table.Cell(rowSpan: 2).Text("CCCC");
                        table.Cell().Text("DDDD");
                        table.Cell().Text("EEEE");
                        table.Cell(row: 3, column: 1).Text("FFFF");
                    });
                });
            });

            // A spans both columns, C two rows, so D and E go below B; F has its own place.
            string[] lines = pdfTool("pdftotext", "-layout", path).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            // -layout keeps cells of one row on one text line. The lines are trimmed and empty
            // ones dropped, so index 0 is the first table row.
            Assert.Equal("AAAA", lines[0]);
            Assert.Matches(@"^BBBB\s+CCCC$", lines[1]);
            Assert.Equal("DDDD", lines[2]);
            Assert.Matches(@"^EEEE\s+FFFF$", lines[3]);

            Action<Document> outside = document => document.Pages(page => page.Content().Table(table =>
            {
                table.ColumnsDefinition(columns => columns.RelativeColumn());
                // With a single column, column index 1 lies outside the table, so Generate is
                // expected to throw.
                table.Cell(row: 0, column: 1).Text("outside");
            }));
            Assert.Throws<LayoutException>(() => PdfDocumentBuilder.Create().Generate(new MemoryStream(), outside));
        }

        [Fact]
        public void ContentThatNeverFitsAndMissingSectionsThrow()
        {
            // Content 2000 high can never fit on a page, and Generate is expected to throw instead
            // of writing a document.
            Action<Document> tooTall = document => document.Pages(page => page.Content().Height(2000).Text("tall"));
            Assert.Throws<LayoutException>(() => PdfDocumentBuilder.Create().Generate(new MemoryStream(), tooTall));

            // The link names a section that is never declared anywhere in the document.
            Action<Document> noSection = document => document.Pages(page => page.Content().SectionLink("nowhere").Text("link"));
            Assert.Throws<LayoutException>(() => PdfDocumentBuilder.Create().Generate(new MemoryStream(), noSection));
        }

        private static void helloPage(Document document)
        {
            document.Pages(page => page.Content().Text("Hello"));
        }

        /// <summary>
        /// Writes the document to a temporary file named after the test and returns its path for
        /// the tool-based checks.
        /// </summary>
        private static string generate(string name, PdfDocumentBuilder builder, Action<Document> handler)
        {
            string path = TestFiles.TempPath("LayoutTests", name);
            builder.Generate(path, handler);
            // qpdf cannot check an encrypted file without its password, so names starting with
            // "encrypted" are checked by the caller.
            if (!name.StartsWith("encrypted"))
                TestFiles.Qpdf("--check " + path);

            return path;
        }

        private static int pageCount(string path)
        {
            // qpdf --show-npages prints only the page count, which is trimmed and parsed.
            return int.Parse(TestFiles.Qpdf("--show-npages " + path).Trim());
        }

        private static string pdfTool(string tool, string args, string path)
        {
            // The path is quoted in case it has spaces. The trailing "-" makes pdftotext write the
            // text to standard output instead of to a .txt file.
            return TestFiles.Tool(tool, args + " \"" + path + "\"" + (tool == "pdftotext" ? " -" : string.Empty));
        }

        /// <summary>
        /// Gives out a new MemoryStream of the requested capacity for each request and counts the
        /// requests. Release and Dispose do nothing, so nothing is pooled or reused.
        /// </summary>
        private sealed class CountingProvider : IPdfStreamProvider
        {
            public int Requests;

            public MemoryStream GetStream(int capacity)
            {
                Requests++;
                return new MemoryStream(capacity);
            }

            public void ReleaseStream(MemoryStream stream)
            {
            }

            public void Dispose()
            {
            }
        }
    }
}
