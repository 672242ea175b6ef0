/*
 * These tests build opened documents from object lists through TestFiles.OnePagePdf, with extra
 * objects numbered from 5. GetFonts must find fonts through page resources, form XObjects and
 * annotation appearances. ReplaceDuplicateFonts must merge fonts with equal programs, and Unembed
 * must drop programs; the results are checked through pdffonts, qpdf and reopening. The tests then
 * use FontDictionary directly to check widths taken from Widths, MissingWidth, the program, a
 * substitute, and W with DW. They also check how codes are split and turned into text through
 * Differences, ToUnicode and embedded CMaps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Internal.Fonts;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Pdf.Internal.Text;
using Xunit;

namespace Quaralix.Tests
{
    public class FontModelTests
    {
        /// <summary>
        /// The same file serves as a source program and as the expected widths.
        /// </summary>
        private const string LiberationSans = "/usr/share/fonts/truetype/liberation/LiberationSans-Regular.ttf";

        /// <summary>
        /// A one-page 400 x 300 PDF (<see cref="TestFiles.OnePagePdf"/>) with the given /Font
        /// resources, content and extra page entries; the extra objects are numbered from 5.
        /// </summary>
        private static byte[] pdf(string fonts, string content, string pageEntries, params string[] objects)
        {
            // The resources dictionary holds only a /Font entry, and the fonts argument is
            // inserted into it as written.
            return TestFiles.OnePagePdf(400, 300, "<< /Font " + fonts + " >>", content, pageEntries, objects);
        }

        /// <summary>
        /// Two equal embedded copies of Liberation Sans (the second also shown by a form) and an
        /// embedded copy named Arial that only an annotation's appearance shows.
        /// </summary>
        private static byte[] threeFonts(byte[] secondProgram)
        {
            // Each TrueTypeFont call yields three objects, so the fonts start at 5, 8 and 11. The
            // two forms are then 14 and 15 and the annotation is 16, which matches the references
            // in the resources, /AP and /Annots.
            byte[] program = File.ReadAllBytes(LiberationSans);
            var objects = new List<string>();
            objects.AddRange(TestFiles.TrueTypeFont(5, "ABCDEF+LiberationSans", program));
            // With a null argument both copies carry identical program bytes; otherwise the second
            // copy carries the given bytes.
            objects.AddRange(TestFiles.TrueTypeFont(8, "ABCDEF+LiberationSans", secondProgram ?? program));
            // This copy has the Liberation Sans program under the name Arial with no subset tag,
            // so name and program do not agree.
            objects.AddRange(TestFiles.TrueTypeFont(11, "Arial", program));
            objects.Add(TestFiles.Stream("/Type /XObject /Subtype /Form /BBox [0 0 400 300] /Resources << /Font << /F2 8 0 R >> >>",
                "BT /F2 20 Tf 20 150 Td (Form) Tj ET"));
            objects.Add(TestFiles.Stream("/Type /XObject /Subtype /Form /BBox [0 0 200 40] /Resources << /Font << /FA 11 0 R >> >>",
                "BT /FA 20 Tf 5 10 Td (Note) Tj ET"));
            // The annotation's font is reached only through its normal appearance stream, object
            // 15, not through the page resources.
            objects.Add("<< /Type /Annot /Subtype /FreeText /Rect [20 20 220 60] /DA (/FA 20 Tf 0 g) /Contents (Note) /AP << /N 15 0 R >> >>");
            return TestFiles.OnePagePdf(400, 300, "<< /Font << /F1 5 0 R >> /XObject << /X1 14 0 R >> >>",
                "BT /F1 24 Tf 20 250 Td (Hello) Tj ET /X1 Do", "/Annots [16 0 R]", objects.ToArray());
        }

        private static List<PdfFont> fonts(PdfDocument doc)
        {
            // The enumeration is copied so that lists from separate calls can be compared.
            return doc.GetFonts().ToList();
        }

        [Fact]
        public void GetFontsListsEachUsedFontOnceWithoutSubsetTag()
        {
            using (var doc = new PdfDocument(new MemoryStream(threeFonts(null))))
            {
                List<PdfFont> all = fonts(doc);
                // The ABCDEF+ tag is stripped from names, and the two Liberation Sans copies still
                // count as two fonts.
                Assert.Equal(new[] { "Arial", "LiberationSans", "LiberationSans" }, all.Select(f => f.Name).OrderBy(n => n));
                // Each of the three entries is a distinct object.
                Assert.Equal(3, all.Distinct().Count());
                // A second call yields an equal list in the same order.
                Assert.Equal(all, fonts(doc));
            }
        }

        [Fact]
        public void ReplaceDuplicateFontsAndUnembedKeepOneCopyAndDropArialProgram()
        {
            string source = TestFiles.TempPath("FontModelTests", "three-fonts.pdf");
            string output = TestFiles.TempPath("FontModelTests", "merged.pdf");
            File.WriteAllBytes(source, threeFonts(null));

            using (var doc = new PdfDocument(source, null))
            {
                // Removing unused objects keeps the merged-away copy and the dropped program out
                // of the output.
                doc.SaveOptions.RemoveUnusedObjects = true;
                // The merge runs before unembedding, so the Arial copy is still embedded when
                // programs are compared.
                doc.ReplaceDuplicateFonts();
                foreach (PdfFont font in doc.GetFonts())
                {
                    if (font.Name == "Arial")
                        font.Unembed();
                }

                doc.Save(output);
            }

            TestFiles.Qpdf("--check " + output);
            // One /FontFile2 is left, the program that the merged Liberation Sans fonts share,
            // while Arial's was dropped.
            Assert.Single(Regex.Matches(TestFiles.QdfText(output), "/FontFile2 "));
            // Two of the three program copies are gone, so the file is less than half its source
            // size.
            Assert.True(new FileInfo(output).Length < new FileInfo(source).Length / 2);

            using (var doc = new PdfDocument(output, null))
            {
                List<PdfFont> all = fonts(doc);
                Assert.Equal(new[] { "Arial", "LiberationSans" }, all.Select(f => f.Name).OrderBy(n => n));
                // Arial is still listed as a font after the merge, but without its program.
                Assert.False(all.Single(f => f.Name == "Arial").Impl.GetMainDictionary().FontDescriptor.IsEmbedded);
                Assert.True(all.Single(f => f.Name == "LiberationSans").Impl.GetMainDictionary().FontDescriptor.IsEmbedded);
            }
        }

        [Fact]
        public void ReplaceDuplicateFontsKeepsFontsWithOtherProgramBytes()
        {
            byte[] other = File.ReadAllBytes(LiberationSans);
            // Flipping the last byte makes the second program differ, so no copies are merged and
            // all three fonts remain.
            other[other.Length - 1] ^= 0xFF;
            using (var doc = new PdfDocument(new MemoryStream(threeFonts(other))))
            {
                doc.ReplaceDuplicateFonts();
                Assert.Equal(3, fonts(doc).Count);
            }
        }

        [Fact]
        public void AddedFontsAreListedAsThemselvesKeptApartAndUnembedded()
        {
            string path = TestFiles.TempPath("FontModelTests", "added.pdf");
            using (var doc = new PdfDocument())
            {
                PdfCanvas canvas = doc.Pages[0].Canvas;
                PdfFont[] added =
                {
                    doc.AddFont("Liberation Sans", false, false, false, false),
                    doc.AddFontFromFile("/usr/share/fonts/truetype/liberation/LiberationSerif-Regular.ttf"),
                    doc.AddFont(PdfBuiltInFont.Courier),
                };
                for (int i = 0; i < added.Length; i++)
                {
                    canvas.Font = added[i];
                    canvas.TextPosition = new PdfPoint(20, 40 + 40 * i);
                    canvas.DrawString("Word" + i, null);
                }

                // GetFonts returns fonts equal to those that AddFont returned, in the order they
                // were added.
                Assert.Equal(added, fonts(doc));
                // Neither the merge nor the save changes the list of added fonts.
                doc.ReplaceDuplicateFonts();
                doc.Save(path);
                Assert.Equal(added, fonts(doc));
                Assert.Equal(new[] { "LiberationSans", "LiberationSerif", "Courier" }, fonts(doc).Select(f => f.Name));
                // The first font is unembedded after a save, and the second save to the same path
                // writes the change.
                fonts(doc)[0].Unembed();
                doc.Save(path);
            }

            string list = TestFiles.Tool("pdffonts", path);
            // Both TrueType faces are written as Identity-H fonts, and only the first lost its
            // embedding.
            Assert.Matches(new Regex(@"^LiberationSans\s.*Identity-H\s+no\s", RegexOptions.Multiline), list);
            Assert.Matches(new Regex(@"^LiberationSerif\s.*Identity-H\s+yes\s", RegexOptions.Multiline), list);
            // Each word was drawn 40 units higher than the last, and each comes out on its own
            // line in the order drawn.
            Assert.Equal("Word0\nWord1\nWord2", TestFiles.Tool("pdftotext", path + " -").Trim());
        }

        [Fact]
        public void UnembedOfCompositeFontDropsDescendantProgram()
        {
            byte[] program = File.ReadAllBytes(LiberationSans);
            // Under Identity-H the string <00240025> holds two two-byte codes.
            byte[] file = pdf("<< /F1 5 0 R >>", "BT /F1 24 Tf 20 250 Td <00240025> Tj ET", "",
                "<< /Type /Font /Subtype /Type0 /BaseFont /ABCDEF+LiberationSans /Encoding /Identity-H /DescendantFonts [6 0 R] >>",
                "<< /Type /Font /Subtype /CIDFontType2 /BaseFont /ABCDEF+LiberationSans /CIDSystemInfo << /Registry (Adobe) /Ordering (Identity) /Supplement 0 >> /FontDescriptor 7 0 R /DW 1000 >>",
                "<< /Type /FontDescriptor /FontName /ABCDEF+LiberationSans /Flags 32 /FontBBox [0 0 1000 1000] /ItalicAngle 0 /Ascent 900 /Descent -200 /CapHeight 700 /StemV 80 /FontFile2 8 0 R >>",
                TestFiles.Stream("/Length1 " + program.Length, program));
            using (var doc = new PdfDocument(new MemoryStream(file)))
            {
                PdfFont font = fonts(doc).Single();
                Assert.Equal("LiberationSans", font.Name);
                font.Unembed();

                // Object 7 is the descriptor of the descendant CIDFont, and Unembed removes its
                // FontFile2 even though the program sits below the Type0 font.
                var descriptor = (PdfDictionaryImpl)doc.InternalDocument.GetObject(7);
                Assert.False(descriptor.ContainsKey("FontFile2"));
                Assert.False(font.Impl.GetMainDictionary().FontDescriptor.IsEmbedded);
            }
        }

        [Fact]
        public void SimpleFontWidthsComeFromWidthsThenMissingWidthThenTheProgram()
        {
            byte[] program = File.ReadAllBytes(LiberationSans);
            // FirstChar 65 makes /Widths give A 500 and B 0.
            byte[] file = pdf("<< /F1 5 0 R >>", "BT /F1 24 Tf 20 250 Td (AB) Tj ET", "",
                "<< /Type /Font /Subtype /TrueType /BaseFont /LiberationSans /FirstChar 65 /LastChar 66 /Widths [500 0] /Encoding /WinAnsiEncoding /FontDescriptor 6 0 R >>",
                "<< /Type /FontDescriptor /FontName /LiberationSans /Flags 32 /FontBBox [0 0 1000 1000] /ItalicAngle 0 /Ascent 900 /Descent -200 /CapHeight 700 /StemV 80 /MissingWidth 250 /FontFile2 7 0 R >>",
                TestFiles.Stream("/Length1 " + program.Length, program));
            using (var doc = new PdfDocument(new MemoryStream(file)))
            {
                FontDictionary font = fonts(doc).Single().Impl.GetMainDictionary();
                // A takes its /Widths entry as it stands.
                Assert.Equal(500, font.GetCharWidth('A'));
                // a zero in /Widths is measured in the font program: 1366 / 2048 units per em
                Assert.Equal(666, font.GetCharWidth('B'));
                // C lies outside FirstChar..LastChar, so MissingWidth 250 applies and the program
                // is not consulted.
                Assert.Equal(250, font.GetCharWidth('C'));
                // The widths of decoded glyphs follow the same rules as GetCharWidth.
                Assert.Equal(new[] { 500.0, 666.0 }, font.PdfStringToText(new PdfStringImpl(TestFiles.Latin1.GetBytes("AB"))).Glyphs().Select(g => g.Width));
            }
        }

        [Fact]
        public void StandardFontWithoutWidthsIsMeasuredInItsSubstitute()
        {
            // Liberation Serif names no glyph "space"; its Unicode cmap has the character.
            byte[] file = pdf("<< /F1 5 0 R >>", "BT /F1 24 Tf 20 250 Td (a b) Tj ET", "",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Times-Bold /Encoding /WinAnsiEncoding >>");
            using (var doc = new PdfDocument(new MemoryStream(file)))
            {
                // The font has no /Widths and no program of its own, so its widths come from the
                // substitute face.
                FontDictionary font = fonts(doc).Single().Impl.GetMainDictionary();
                Assert.Equal(250, font.GetCharWidth(' '));
                Assert.Equal(500, font.GetCharWidth('a'));
            }
        }

        [Fact]
        public void CompositeFontWidthsComeFromWThenDW()
        {
            // The W entry 1 [100 200] gives CIDs 1 and 2 their own widths, and 5 7 300 gives CIDs
            // 5 to 7 a width of 300. CIDs 3, 4 and 8 fall back to DW 900.
            byte[] file = pdf("<< /F1 5 0 R >>", "", "",
                "<< /Type /Font /Subtype /Type0 /BaseFont /Test /Encoding /Identity-H /DescendantFonts [6 0 R] >>",
                "<< /Type /Font /Subtype /CIDFontType2 /BaseFont /Test /DW 900 /W [1 [100 200] 5 7 300] >>");
            using (var doc = new PdfDocument(new MemoryStream(file)))
            {
                FontDictionary font = fonts(doc).Single().Impl.GetMainDictionary();
                Assert.Equal(new[] { 100, 200, 900, 900, 300, 300, 300, 900 },
                    Enumerable.Range(1, 8).Select(cid => font.GetCharWidth((char)cid)));
            }
        }

        [Fact]
        public void DifferencesReplaceNamesOfTheBaseEncoding()
        {
            // Differences map code 65 to Omega, 66 to uni20AC, 67 to f_i and 68 to u1D400. Codes
            // 0x80 and 0x61 keep their WinAnsi names.
            byte[] file = pdf("<< /F1 5 0 R >>", "", "",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding << /BaseEncoding /WinAnsiEncoding /Differences [65 /Omega /uni20AC 67 /f_i /u1D400] >> >>");
            using (var doc = new PdfDocument(new MemoryStream(file)))
            {
                FontDictionary font = fonts(doc).Single().Impl.GetMainDictionary();
                TextChunk text = font.PdfStringToText(new PdfStringImpl(new byte[] { 0x41, 0x42, 0x43, 0x44, 0x80, 0x61 }));
                // Glyph names become text as follows: Omega is a known name, uniXXXX and uXXXXX
                // give code points, and f_i splits into "fi". The supplementary-plane character is
                // one surrogate pair.
                Assert.Equal("\u03A9\u20ACfi\U0001D400\u20ACa", text.Text);
                Assert.Equal(new[] { "Omega", "uni20AC", "f_i", "u1D400", "Euro", "a" }, text.GetGlyphNames());
            }
        }

        [Fact]
        public void ToUnicodeMapsBfcharAndBfrangeCodes()
        {
            // The first bfrange maps 0x10..0x12 to a, b and c. The second maps 0x20 to "fl" and
            // 0x21 to "X" through its array.
            string toUnicode = "/CIDInit /ProcSet findresource begin 12 dict begin begincmap\n" +
                "1 begincodespacerange <0000> <FFFF> endcodespacerange\n" +
                "1 beginbfchar <0003> <0041> endbfchar\n" +
                "2 beginbfrange <0010> <0012> <0061> <0020> <0021> [<0066006C> <0058>] endbfrange\n" +
                "endcmap CMapName currentdict /CMap defineresource pop end end";
            byte[] file = pdf("<< /F1 5 0 R >>", "", "",
                "<< /Type /Font /Subtype /Type0 /BaseFont /Test /Encoding /Identity-H /DescendantFonts [6 0 R] /ToUnicode 7 0 R >>",
                "<< /Type /Font /Subtype /CIDFontType2 /BaseFont /Test >>",
                TestFiles.Stream("", toUnicode));
            using (var doc = new PdfDocument(new MemoryStream(file)))
            {
                FontDictionary font = fonts(doc).Single().Impl.GetMainDictionary();
                TextChunk text = font.PdfStringToText(new PdfStringImpl(new byte[] { 0, 3, 0, 0x11, 0, 0x12, 0, 0x20, 0, 0x21 }));
                Assert.Equal("Abcfl" + "X", text.Text);
                // Identity-H reads two bytes per code, and code 0x20 stays one glyph even though
                // it yields two characters.
                Assert.Equal(new[] { 3, 0x11, 0x12, 0x20, 0x21 }, text.Glyphs().Select(g => g.Code));
            }
        }

        [Fact]
        public void EmbeddedCMapSplitsOneAndTwoByteCodesByCodespace()
        {
            // The codespace gives one-byte codes 00..7F and two-byte codes 8140..FEFE, and each
            // cidrange numbers its codes from its start CID.
            string cmap = "/CIDInit /ProcSet findresource begin 12 dict begin begincmap\n" +
                "2 begincodespacerange <00> <7F> <8140> <FEFE> endcodespacerange\n" +
                "1 begincidrange <20> <7E> 1 endcidrange\n" +
                "1 begincidrange <8140> <817E> 100 endcidrange\n" +
                "endcmap CMapName currentdict /CMap defineresource pop end end";
            byte[] file = pdf("<< /F1 5 0 R >>", "", "",
                "<< /Type /Font /Subtype /Type0 /BaseFont /Test /Encoding 7 0 R /DescendantFonts [6 0 R] >>",
                "<< /Type /Font /Subtype /CIDFontType0 /BaseFont /Test /W [34 [400] 101 [800]] >>",
                TestFiles.Stream("/Type /CMap /CMapName /Test", cmap));
            using (var doc = new PdfDocument(new MemoryStream(file)))
            {
                var font = (Type0FontDictionary)fonts(doc).Single().Impl.GetMainDictionary();
                byte[] bytes = { 0x41, 0x81, 0x41 };
                int code, length;
                // 0x41 lies in the one-byte range, so its CID is 1 + 0x41 - 0x20 = 34.
                Assert.Equal(34, font.GetCid(bytes, 0, out code, out length));
                Assert.Equal(1, length);
                // 0x81 lies outside 00..7F, so two bytes are read; 0x8141 falls in the second
                // range, giving 100 + 1 = 101.
                Assert.Equal(101, font.GetCid(bytes, 1, out code, out length));
                Assert.Equal(0x8141, code);
                Assert.Equal(2, length);
                // The glyph widths are the W entries of CIDs 34 and 101.
                Assert.Equal(new[] { 400.0, 800.0 }, font.PdfStringToText(new PdfStringImpl(bytes)).Glyphs().Select(g => g.Width));
            }
        }
    }

    internal static class FontModelTestExtensions
    {
        /// <summary>
        /// Glyphs are produced by index from GetGlyph, so the sequence follows the chunk's order.
        /// </summary>
        public static IEnumerable<ExtendedGlyph> Glyphs(this TextChunk chunk)
        {
            for (int i = 0; i < chunk.Length; i++)
                yield return chunk.GetGlyph(i);
        }
    }
}
