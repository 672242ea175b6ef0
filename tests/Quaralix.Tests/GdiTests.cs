using System.Diagnostics;
using System.Drawing;
using System.IO;

using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Gdi;
using Xunit;

namespace Quaralix.Tests
{
    public class GdiTests
    {
        [Fact]
        public void FontLoaderReadsTheInstalledFileAndNothingForAnUnknownFamily()
        {
            var loader = new GdiFontLoader();
            byte[] bold = loader.Load("Liberation Sans", true, false);
            Assert.Equal(File.ReadAllBytes(fontconfigFile("Liberation Sans:bold")), bold);
            Assert.NotEqual(bold, loader.Load("Liberation Sans", false, true));
            Assert.Null(loader.Load("No Such Family", false, false));
        }

        [Fact]
        public void BoxesFlipToTopDownRectanglesAndRectanglesMeetOnlyByOverlap()
        {
            var box = new PdfBox(10, 700, 110, 600);
            Assert.Equal(new RectangleF(10, 92, 100, 100), box.ToRectangleF(792));

            var rect = new PdfRectangle(0, 0, 100, 50);
            Assert.False(rect.IntersectsWith(new RectangleF(100, 0, 10, 10)));
            rect.Intersect(new RectangleF(50, 25, 100, 100));
            Assert.Equal(new RectangleF(50, 25, 50, 25), rect.ToRectangleF());
            Assert.Equal(new Size(10, 0), new PdfSize(10.9, 0.5).ToSize());
        }

        private static string fontconfigFile(string pattern)
        {
            var info = new ProcessStartInfo("fc-match", "-f %{file} \"" + pattern + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };

            using (Process process = Process.Start(info))
            {
                string file = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return file;
            }
        }
    }
}
