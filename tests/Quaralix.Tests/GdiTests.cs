using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Gdi;
using Xunit;

namespace Quaralix.Tests
{
    /// <summary>
    /// Checks the System.Drawing side: fonts found through fontconfig, and bitmaps drawn with
    /// colour keys and masks.
    /// </summary>
    public class GdiTests
    {
        [Fact]
        public void FontLoaderReadsTheInstalledFileAndNothingForAnUnknownFamily()
        {
            var loader = new GdiFontLoader();
            // With true as the second argument, the loader must return the very file fc-match
            // picks for the bold style.
            byte[] bold = loader.Load("Liberation Sans", true, false);
            Assert.Equal(File.ReadAllBytes(fontconfigFile("Liberation Sans:bold")), bold);
            // The other style must load a different file, so the flags are not ignored.
            Assert.NotEqual(bold, loader.Load("Liberation Sans", false, true));
            // An unknown family gives null here, while AddFont with the same family throws
            // (below).
            Assert.Null(loader.Load("No Such Family", false, false));
        }

        [Fact]
        public void FontsFromSystemDrawingMeasureAndShowText()
        {
            string path = TestFiles.TempPath("gdi", "fonts.pdf");
            using (var doc = new PdfDocument())
            {
                PdfCanvas canvas = doc.Pages[0].Canvas;
                canvas.Font = doc.AddFont("Liberation Serif", FontStyle.Bold);
                canvas.FontSize = 20;
                canvas.TextPosition = new PdfPoint(50, 50);
                canvas.DrawString("Bold serif", null);
                // The Font is disposed as soon as it is added, before any text is drawn with it.
                using (var font = new Font("Liberation Sans", 12, FontStyle.Italic))
                    canvas.Font = doc.AddFont(font);

                canvas.TextPosition = new PdfPoint(50, 100);
                canvas.DrawString("Italic sans", null);
                Assert.Throws<UnsupportedFontException>(() => doc.AddFont("No Such Family", FontStyle.Regular));
                doc.Save(path);
            }

            TestFiles.Qpdf("--check " + path);
            string fonts = TestFiles.Tool("pdffonts", path);
            Assert.Contains("LiberationSerif-Bold", fonts);
            Assert.Contains("LiberationSans-Italic", fonts);
            string text = TestFiles.Tool("pdftotext", path + " -");
            Assert.Contains("Bold serif", text);
            Assert.Contains("Italic sans", text);
        }

        [Fact]
        public void ImagesFromSystemDrawingShowWithTheirMasks()
        {
            string path = TestFiles.TempPath("gdi", "images.pdf");
            using (var doc = new PdfDocument())
            using (Bitmap halves = halvesBitmap())
            using (Bitmap mask = new Bitmap(20, 20, PixelFormat.Format1bppIndexed))
            {
                // The 1-bpp mask is 0 (black) everywhere: a stencil that paints every pixel.
                PdfCanvas canvas = doc.Pages[0].Canvas;
                canvas.DrawImage(doc.AddImage(halves), 0, 0, 100, 100, 0);
                // Blue is the colour key, so the blue half is left out and the white page shows at
                // (275, 50).
                canvas.DrawImage(doc.AddImage(halves, new PdfRgbColor(0, 0, 255)), 200, 0, 100, 100, 0);
                canvas.DrawImage(doc.AddImage(halves, mask), 400, 0, 100, 100, 0);
                Assert.Throws<PdfException>(() => doc.AddImage(halves, (Image)halves));
                doc.Save(path);
            }

            TestFiles.Qpdf("--check " + path);
            using (Bitmap page = TestFiles.Render(path))
            {
                // Each image is 100 wide, starting at 0, 200 and 400: x 25 falls in its red half
                // and x 75 in its blue half.
                Assert.Equal(Color.FromArgb(255, 0, 0), page.GetPixel(25, 50));
                Assert.Equal(Color.FromArgb(0, 0, 255), page.GetPixel(75, 50));
                Assert.Equal(Color.FromArgb(255, 0, 0), page.GetPixel(225, 50));
                Assert.Equal(Color.FromArgb(255, 255, 255), page.GetPixel(275, 50));
                // The all-black mask paints every pixel, so the image shows right down to its
                // bottom edge.
                Assert.Equal(Color.FromArgb(0, 0, 255), page.GetPixel(475, 95));
            }
        }

        [Fact]
        public void TiffImageOpensAsFrames()
        {
            // libgdiplus writes no multi-frame TIFF: two grey frames, 20 and 30 pixels wide.
            string tiff = TestFiles.TempPath("gdi", "frames.tif");
            File.WriteAllBytes(tiff, greyTiff(20, 30));
            using (var doc = new PdfDocument())
            using (Image image = Image.FromFile(tiff))
            {
                // libgdiplus saves the active frame only, so the frames read back are those it
                // writes; the library itself reads both (ImageTests).
                PdfImageFrames frames = doc.OpenImage(image);
                // The first frame is 20 wide, whichever frames libgdiplus kept.
                Assert.Equal(20, frames[0].Width);
                // Read from the raw bytes, the file has both frames.
                Assert.Equal(2, doc.OpenImage(new MemoryStream(File.ReadAllBytes(tiff))).Count);
            }
        }

        private static byte[] greyTiff(params int[] widths)
        {
            var data = new MemoryStream();
            var writer = new BinaryWriter(data);
            // Little-endian TIFF header: "II", then 42 as a two-byte number.
            writer.Write(new byte[] { 0x49, 0x49, 42, 0 });
            // The first IFD follows the 8-byte header.
            writer.Write(8);
            foreach (int width in widths)
            {
                // The pixels follow this IFD: a 2-byte count, 9 entries of 12 bytes and a 4-byte
                // next-IFD offset. For the first frame that is 8 + 2 + 108 + 4 = 122.
                long pixels = data.Position + 2 + 9 * 12 + 4;
                // Tag, type (3 short, 4 long) and value. Width and width * 10 are cast to ushort,
                // so width * 10 must stay below 65536.
                ushort[,] entries =
                {
                    { 256, 3, (ushort)width }, { 257, 3, 10 }, { 258, 3, 8 }, { 259, 3, 1 }, { 262, 3, 1 },
                    { 273, 4, 0 }, { 277, 3, 1 }, { 278, 3, 10 }, { 279, 4, (ushort)(width * 10) },
                };
                writer.Write((ushort)9);
                for (int i = 0; i < 9; i++)
                {
                    writer.Write(entries[i, 0]);
                    writer.Write(entries[i, 1]);
                    writer.Write(1);
                    // Each value fills a 4-byte field, and a short lands in its first two bytes.
                    // The strip offset is the one value not fixed in advance.
                    writer.Write(entries[i, 0] == 273 ? (uint)pixels : entries[i, 2]);
                }

                // The chain ends at the first frame whose width equals the last one, so that width
                // may appear only last.
                bool last = width == widths[widths.Length - 1];
                // The next IFD follows this frame's pixels: 122 + 20 * 10 = 322 for the second
                // frame of greyTiff(20, 30).
                writer.Write(last ? 0 : (uint)(pixels + width * 10));
                writer.Write(Enumerable.Repeat((byte)0x80, width * 10).ToArray());
            }

            return data.ToArray();
        }

        private static Bitmap halvesBitmap()
        {
            var bitmap = new Bitmap(20, 20, PixelFormat.Format24bppRgb);
            for (int y = 0; y < 20; y++)
            {
                for (int x = 0; x < 20; x++)
                    bitmap.SetPixel(x, y, x < 10 ? Color.Red : Color.Blue);
            }

            return bitmap;
        }

        private static string fontconfigFile(string pattern)
        {
            // -f %{file} makes fc-match print only the path of its best match.
            return TestFiles.Tool("fc-match", "-f %{file} \"" + pattern + "\"");
        }
    }
}
