/*
 * Renders the first page of a sample PDF onto a white bitmap whose size comes from the page's
 * width and height, then saves the bitmap as DrawPage.png.
 */
using System.Drawing;
using System.Drawing.Imaging;
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Gdi;

namespace BitMiracle.Quaralix.Samples
{
    public sealed class DrawPage
    {
        public static void Main()
        {
            using (PdfDocument doc = new PdfDocument(@"Sample Data/sample.pdf"))
            {
                PdfPage page = doc.Pages[0];
                using (Bitmap bitmap = new Bitmap((int)page.Width, (int)page.Height))
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        // A new bitmap starts transparent, so clearing it makes areas the page
                        // leaves unpainted white.
                        g.Clear(Color.White);
                        page.Draw(g);
                    }

                    bitmap.Save("DrawPage.png", ImageFormat.Png);
                }
            }
        }
    }
}
