using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Gdi;
using Xunit;

namespace Quaralix.Tests
{
    public class RenderTests
    {
        private static byte[] pdf(string resources, string content, params string[] objects)
        {
            return TestFiles.OnePagePdf(100, 100, resources, content, "", objects);
        }

        /// <summary>
        /// Draws the page on a white bitmap of the page size at 72 dpi (a point of the page is a
        /// pixel) and gives the colours at the points (from the top left of the page).
        /// </summary>
        private static Color[] render(byte[] file, params int[] points)
        {
            using (Bitmap bitmap = draw(file))
            {
                var colors = new Color[points.Length / 2];
                for (int i = 0; i < colors.Length; i++)
                    colors[i] = bitmap.GetPixel(points[i * 2], points[i * 2 + 1]);

                return colors;
            }
        }

        /// <summary>
        /// The page drawn on a white bitmap of its size at 72 dpi.
        /// </summary>
        private static Bitmap draw(byte[] file)
        {
            using (var doc = new PdfDocument(new MemoryStream(file)))
            {
                var bitmap = new Bitmap(100, 100, PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.White);
                    doc.Pages[0].Draw(g);
                }

                return bitmap;
            }
        }

        /// <summary>
        /// The colours pdftoppm gives at the points of the page drawn at 72 dpi.
        /// </summary>
        private static Color[] renderWithPoppler(byte[] file, string name, params int[] points)
        {
            string path = TestFiles.TempPath("RenderTests", name + ".pdf");
            File.WriteAllBytes(path, file);
            using (Bitmap page = TestFiles.Render(path))
            {
                var colors = new Color[points.Length / 2];
                for (int i = 0; i < colors.Length; i++)
                    colors[i] = page.GetPixel(points[i * 2], points[i * 2 + 1]);

                return colors;
            }
        }

        private static void assertColor(int r, int g, int b, Color actual)
        {
            TestFiles.AssertColor(Color.FromArgb(r, g, b), actual, 10);
        }

        [Fact]
        public void PathsAreFilledAndStrokedInTheirColours()
        {
            // Red, grey and CMYK-black fills, an even-odd ring, and a thick blue stroke.
            byte[] file = pdf("<< >>",
                "1 0 0 rg 0 50 50 50 re f 0.5 g 50 50 50 50 re f 0 0 0 1 k 0 0 20 20 re f " +
                "0 1 0 rg 30 0 40 40 re 40 10 20 20 re f* 0 0 1 RG 6 w 80 0 m 80 40 l S");
            Color[] c = render(file, 25, 25, 75, 25, 10, 90, 35, 65, 50, 80, 80, 80, 90, 80);
            assertColor(255, 0, 0, c[0]);
            assertColor(128, 128, 128, c[1]);
            assertColor(0, 0, 0, c[2]);
            assertColor(0, 255, 0, c[3]);
            assertColor(255, 255, 255, c[4]);
            assertColor(0, 0, 255, c[5]);
            assertColor(255, 255, 255, c[6]);
        }

        [Fact]
        public void EvenOddClipsLeaveTheHoleOfARing()
        {
            // Two squares drawn the same way round: by the even-odd rule the inner one is a hole
            // in the clip; a red fill over the page shows the ring only.
            byte[] file = pdf("<< >>", "10 10 80 80 re 30 30 40 40 re W* n 1 0 0 rg 0 0 100 100 re f");
            int[] points = { 50, 50, 20, 20, 80, 50, 5, 5 };
            Color[] expected = renderWithPoppler(file, "evenodd-clip", points);
            Color[] c = render(file, points);
            assertColor(255, 255, 255, expected[0]);
            assertColor(255, 0, 0, expected[1]);
            for (int i = 0; i < c.Length; i++)
                TestFiles.AssertColor(expected[i], c[i], 10);
        }

        [Fact]
        public void ClipsDashesAndCapsLimitWhatIsPainted()
        {
            // A clip to the left half; a dashed line [10 10] with square caps on y = 20 from 10.
            byte[] file = pdf("<< >>",
                "q 0 50 50 50 re W n 1 0 0 rg 0 50 100 50 re f Q " +
                "0 0 1 RG 4 w 2 J [10 10] 0 d 10 20 m 90 20 l S");
            Color[] c = render(file, 25, 25, 75, 25, 15, 80, 25, 80, 8, 80);
            assertColor(255, 0, 0, c[0]);
            assertColor(255, 255, 255, c[1]);
            assertColor(0, 0, 255, c[2]);
            assertColor(255, 255, 255, c[3]);
            assertColor(0, 0, 255, c[4]);
        }

        [Fact]
        public void ImagesAreDrawnWithTheirSoftMasksAndDecodeArrays()
        {
            // A 2 × 2 RGB image whose soft mask hides its bottom right, and a grey image with an
            // inverted decode array; a stencil mask paints the fill colour.
            byte[] rgb = { 255, 0, 0, 0, 255, 0, 0, 0, 255, 255, 255, 0 };
            byte[] mask = { 255, 255, 255, 0 };
            byte[] gray = { 0, 255 };
            byte[] file = pdf("<< /XObject << /A 5 0 R /B 7 0 R >> >>",
                "q 50 0 0 50 0 50 cm /A Do Q q 50 0 0 50 50 50 cm /B Do Q " +
                "0 0 1 rg q 50 0 0 50 0 0 cm BI /W 2 /H 1 /IM true /BPC 1 ID \u0080 EI Q",
                TestFiles.Stream("/Type /XObject /Subtype /Image /Width 2 /Height 2 /ColorSpace /DeviceRGB /BitsPerComponent 8 /SMask 6 0 R", rgb),
                TestFiles.Stream("/Type /XObject /Subtype /Image /Width 2 /Height 2 /ColorSpace /DeviceGray /BitsPerComponent 8", mask),
                TestFiles.Stream("/Type /XObject /Subtype /Image /Width 2 /Height 1 /ColorSpace /DeviceGray /BitsPerComponent 8 /Decode [1 0]", gray));
            Color[] c = render(file, 12, 12, 37, 12, 12, 37, 37, 37, 62, 25, 87, 25, 12, 75, 37, 75);
            assertColor(255, 0, 0, c[0]);
            assertColor(0, 255, 0, c[1]);
            assertColor(0, 0, 255, c[2]);
            assertColor(255, 255, 255, c[3]);
            assertColor(255, 255, 255, c[4]);
            assertColor(0, 0, 0, c[5]);
            assertColor(255, 255, 255, c[6]);
            assertColor(0, 0, 255, c[7]);
        }

        [Fact]
        public void TextIsFilledFromGlyphOutlinesOrType3ProceduresAndClipsInClipModes()
        {
            // A big filled I of Helvetica; a Type 3 glyph (a square of half the em) in blue;
            // then text in mode 7 clips a green fill to its glyphs.
            byte[] file = pdf("<< /Font << /F 5 0 R /T 6 0 R >> >>",
                "BT /F 80 Tf 10 30 Td 1 0 0 rg (I) Tj ET BT /T 20 Tf 80 80 Td 0 0 1 rg (a) Tj ET " +
                "BT /F 80 Tf 7 Tr 50 30 Td (I) Tj ET 0 1 0 rg 0 0 100 100 re f",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                "<< /Type /Font /Subtype /Type3 /FontBBox [0 0 1000 1000] /FontMatrix [0.001 0 0 0.001 0 0] /FirstChar 97 /LastChar 97 " +
                "/Widths [1000] /Encoding << /Differences [97 /square] >> /CharProcs << /square 7 0 R >> >>",
                TestFiles.Stream("", "1000 0 d0 0 0 500 500 re f"));
            Color[] c = render(file, 19, 50, 40, 50, 59, 50, 75, 20, 45, 50, 85, 15, 95, 15);
            assertColor(255, 0, 0, c[0]);
            assertColor(255, 255, 255, c[1]);
            assertColor(0, 255, 0, c[2]);
            assertColor(255, 255, 255, c[3]);
            assertColor(255, 255, 255, c[4]);
            assertColor(0, 0, 255, c[5]);
            assertColor(255, 255, 255, c[6]);
        }

        [Fact]
        public void VerticalFontsWriteDownThePage()
        {
            // Two glyphs of an Identity-V font from (20, 90): each hangs below its vertical
            // origin, the second a font size (the default vertical advance) below the first.
            byte[] file = pdf("<< /Font << /V 5 0 R >> >>", "BT /V 20 Tf 20 90 Td <00240024> Tj ET",
                "<< /Type /Font /Subtype /Type0 /BaseFont /Arial /Encoding /Identity-V /DescendantFonts [<< /Type /Font " +
                "/Subtype /CIDFontType2 /BaseFont /Arial /CIDSystemInfo << /Registry (Adobe) /Ordering (Identity) /Supplement 0 >> " +
                "/FontDescriptor << /Type /FontDescriptor /FontName /Arial /Flags 32 /FontBBox [-665 -325 2000 1040] /ItalicAngle 0 " +
                "/Ascent 905 /Descent -212 /CapHeight 716 /StemV 80 >> /DW 1000 >>] >>");
            using (Bitmap page = draw(file))
            {
                Assert.True(TestFiles.DarkPixels(page, 0, 10, 30, 20) > 0);
                Assert.True(TestFiles.DarkPixels(page, 0, 30, 30, 20) > 0);
                Assert.Equal(0, TestFiles.DarkPixels(page, 0, 0, 100, 10) + TestFiles.DarkPixels(page, 30, 0, 70, 100));
            }
        }

        [Fact]
        public void ShadingsOfEveryKindAreRendered()
        {
            // Axial red to blue across the top left square; radial, not extended, in the top
            // right; a free-form triangle (type 4) in the bottom half.
            byte[] triangle =
            {
                0, 0, 0, 0, 0, 255, 0, 0,
                0, 255, 255, 0, 0, 0, 255, 0,
                0, 0, 0, 127, 255, 0, 0, 255,
            };
            byte[] file = pdf("<< /Shading << /A 5 0 R /R 6 0 R /M 7 0 R >> >>",
                "q 0 50 50 50 re W n /A sh Q q 50 50 50 50 re W n /R sh Q q 0 0 100 50 re W n /M sh Q",
                "<< /ShadingType 2 /ColorSpace /DeviceRGB /Coords [0 0 50 0] /Function 8 0 R >>",
                "<< /ShadingType 3 /ColorSpace /DeviceRGB /Coords [75 75 0 75 75 20] /Function 8 0 R >>",
                TestFiles.Stream("/ShadingType 4 /ColorSpace /DeviceRGB /BitsPerCoordinate 16 /BitsPerComponent 8 /BitsPerFlag 8 /Decode [0 100 0 100 0 1 0 1 0 1]", triangle),
                "<< /FunctionType 2 /Domain [0 1] /C0 [1 0 0] /C1 [0 0 1] /N 1 >>");
            Color[] c = render(file, 2, 25, 25, 25, 48, 25, 75, 25, 75, 35, 95, 45, 2, 98, 20, 80);
            assertColor(250, 0, 5, c[0]);
            assertColor(128, 0, 127, c[1]);
            assertColor(5, 0, 250, c[2]);
            assertColor(255, 0, 0, c[3]);
            assertColor(128, 0, 127, c[4]);
            assertColor(255, 255, 255, c[5]);
            assertColor(241, 6, 8, c[6]);
            assertColor(102, 51, 102, c[7]);
        }

        [Fact]
        public void TilingAndShadingPatternsFillPaths()
        {
            // A 20 × 20 cell with a red square in its lower left corner fills the top half; a
            // grey axial shading pattern fills the bottom quarter and strokes a line above it.
            byte[] file = pdf("<< /Pattern << /T 5 0 R /S 6 0 R >> >>",
                "/Pattern cs /T scn 0 50 100 50 re f /S scn 0 0 100 25 re f /Pattern CS /S SCN 10 w 0 37 m 100 37 l S",
                TestFiles.Stream("/PatternType 1 /PaintType 1 /TilingType 1 /BBox [0 0 20 20] /XStep 20 /YStep 20 /Resources << >>", "1 0 0 rg 0 0 10 10 re f"),
                "<< /PatternType 2 /Shading << /ShadingType 2 /ColorSpace /DeviceGray /Coords [0 0 100 0] /Function << /FunctionType 2 /Domain [0 1] /C0 [0] /C1 [1] /N 1 >> /Extend [true true] >> >>");
            Color[] c = render(file, 5, 35, 15, 35, 5, 45, 45, 15, 25, 85, 75, 85, 75, 63, 75, 55);
            assertColor(255, 0, 0, c[0]);
            assertColor(255, 255, 255, c[1]);
            assertColor(255, 255, 255, c[2]);
            assertColor(255, 0, 0, c[3]);
            assertColor(64, 64, 64, c[4]);
            assertColor(191, 191, 191, c[5]);
            assertColor(191, 191, 191, c[6]);
            assertColor(255, 255, 255, c[7]);
        }

        [Fact]
        public void TransparencyAlphaBlendModesGroupsAndSoftMasks()
        {
            // Red below; blue at alpha 0.5; green multiplied; a group at alpha 0.5; a soft mask
            // whose luminosity is white only on the left of its area.
            byte[] file = pdf("<< /ExtGState << /H 5 0 R /M 6 0 R /S 7 0 R >> /XObject << /G 8 0 R >> >>",
                "1 0 0 rg 0 0 100 100 re f " +
                "q /H gs 0 0 1 rg 0 50 50 50 re f Q " +
                "q /M gs 0 1 0 rg 50 50 50 50 re f Q " +
                "q /H gs /G Do Q " +
                "q /S gs 0 0 1 rg 50 0 50 50 re f Q",
                "<< /ca 0.5 >>",
                "<< /BM /Multiply >>",
                "<< /SMask << /S /Luminosity /G 9 0 R >> >>",
                TestFiles.Stream("/Type /XObject /Subtype /Form /BBox [0 0 100 100] /Group << /S /Transparency >>", "1 1 1 rg 0 0 50 50 re f"),
                TestFiles.Stream("/Type /XObject /Subtype /Form /BBox [0 0 100 100] /Group << /S /Transparency /CS /DeviceGray >>", "1 g 50 0 25 50 re f"));
            Color[] c = render(file, 25, 25, 75, 25, 25, 75, 60, 75, 90, 75);
            assertColor(128, 0, 127, c[0]);
            assertColor(0, 0, 0, c[1]);
            assertColor(255, 128, 128, c[2]);
            assertColor(0, 0, 255, c[3]);
            assertColor(255, 0, 0, c[4]);
        }

        [Fact]
        public void SoftMaskValuesPassThroughTheirTransferFunction()
        {
            // The mask's group is white on the left half over a black backdrop; its transfer
            // function inverts the luminosity, so the blue fill shows on the right half only.
            byte[] file = pdf("<< /ExtGState << /S 5 0 R >> >>",
                "q /S gs 0 0 1 rg 0 0 100 100 re f Q",
                "<< /SMask << /S /Luminosity /G 6 0 R /TR << /FunctionType 2 /Domain [0 1] /C0 [1] /C1 [0] /N 1 >> >> >>",
                TestFiles.Stream("/Type /XObject /Subtype /Form /BBox [0 0 100 100] /Group << /S /Transparency /CS /DeviceGray >>", "1 g 0 0 50 100 re f"));
            Color[] c = render(file, 25, 50, 75, 50);
            assertColor(255, 255, 255, c[0]);
            assertColor(0, 0, 255, c[1]);
        }

        [Fact]
        public void MarksOfAKnockoutGroupReplaceTheMarksBelowThem()
        {
            // Red, then blue over it, both at alpha 0.5 in a knockout group: where they overlap
            // the blue is over the page alone.
            byte[] file = pdf("<< /XObject << /G 5 0 R >> >>", "/G Do",
                TestFiles.Stream("/Type /XObject /Subtype /Form /BBox [0 0 100 100] /Group << /S /Transparency /I true /K true >> " +
                    "/Resources << /ExtGState << /H << /ca 0.5 >> >> >>",
                    "/H gs 1 0 0 rg 10 10 60 60 re f 0 0 1 rg 30 30 60 60 re f"));
            Color[] c = render(file, 20, 70, 50, 50, 80, 20);
            assertColor(255, 128, 128, c[0]);
            assertColor(128, 128, 255, c[1]);
            assertColor(128, 128, 255, c[2]);
        }

        [Fact]
        public void AnnotationAppearancesAreDrawnAndHiddenOptionalContentIsNot()
        {
            // A red appearance fitted onto the annotation's rectangle; a blue square in a
            // section of a layer the default configuration turns off, and a green one in a layer
            // left on.
            var objects = new SortedDictionary<int, string>
            {
                { 1, "<< /Type /Catalog /Pages 2 0 R /OCProperties << /OCGs [6 0 R 7 0 R] /D << /OFF [6 0 R] >> >> >>" },
                { 2, "<< /Type /Pages /Kids [3 0 R] /Count 1 /MediaBox [0 0 100 100] >>" },
                { 3, "<< /Type /Page /Parent 2 0 R /Resources << /Properties << /Off 6 0 R /On 7 0 R >> >> /Contents 4 0 R /Annots [5 0 R] >>" },
                { 4, TestFiles.Stream("", "/OC /Off BDC 0 0 1 rg 0 0 50 50 re f EMC /OC /On BDC 0 1 0 rg 50 0 50 50 re f EMC") },
                { 5, "<< /Type /Annot /Subtype /Square /Rect [50 50 100 100] /AP << /N 8 0 R >> >>" },
                { 6, "<< /Type /OCG /Name (Off) >>" },
                { 7, "<< /Type /OCG /Name (On) >>" },
                { 8, TestFiles.Stream("/Type /XObject /Subtype /Form /BBox [0 0 10 10]", "1 0 0 rg 0 0 10 10 re f") },
            };
            var text = new StringBuilder("%PDF-1.7\n");
            TestFiles.AppendSection(text, objects, "<< /Size 9 /Root 1 0 R >>");
            byte[] file = TestFiles.Latin1.GetBytes(text.ToString());
            Color[] c = render(file, 75, 25, 25, 25, 25, 75, 75, 75);
            assertColor(255, 0, 0, c[0]);
            assertColor(255, 255, 255, c[1]);
            assertColor(255, 255, 255, c[2]);
            assertColor(0, 255, 0, c[3]);
        }

        [Fact]
        public void RotatedAndCroppedPagesAreTurned()
        {
            // The crop box is the left half; the page turns by 90 degrees, so its top (red)
            // comes to the right.
            byte[] file = TestFiles.OnePagePdf(100, 100, "<< >>", "1 0 0 rg 0 75 50 25 re f 0 0 1 rg 50 0 50 100 re f",
                "/CropBox [0 0 50 100] /Rotate 90");
            Color[] c = render(file, 90, 10, 10, 10, 60, 45);
            assertColor(255, 0, 0, c[0]);
            assertColor(255, 255, 255, c[1]);
            assertColor(255, 255, 255, c[2]);
        }
    }
}
