using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Internal.Images;
using BitMiracle.Quaralix.Streams;
using Xunit;

namespace Quaralix.Tests
{
    /// <summary>
    /// JPEG files added to a document show upright whatever EXIF orientation their pixels are
    /// stored in.
    /// </summary>
    public class JpegOrientationTests
    {
        private const int Width = 64;
        private const int Height = 40;

        // The upright picture's quadrants: top left, top right, bottom left, bottom right.
        private static readonly Color[] Quadrants = { Color.Red, Color.Lime, Color.Blue, Color.White };

        // How to store the upright picture so that a viewer following EXIF orientation 1 to 8
        // shows it upright again.
        private static readonly RotateFlipType[] Stored =
        {
            RotateFlipType.RotateNoneFlipNone,
            RotateFlipType.RotateNoneFlipX,
            RotateFlipType.Rotate180FlipNone,
            RotateFlipType.RotateNoneFlipY,
            RotateFlipType.Rotate90FlipX,
            RotateFlipType.Rotate270FlipNone,
            RotateFlipType.Rotate270FlipX,
            RotateFlipType.Rotate90FlipNone,
        };

        // Where the n-th image is drawn, a point a pixel: five in a row.
        private static int slotX(int n)
        {
            return 10 + n % 5 * 100;
        }

        private static int slotY(int n)
        {
            return 10 + n / 5 * 100;
        }

        private static Bitmap storedBitmap(int orientation)
        {
            var bitmap = new Bitmap(Width, Height, PixelFormat.Format24bppRgb);
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                    bitmap.SetPixel(x, y, Quadrants[(y < Height / 2 ? 0 : 2) + (x < Width / 2 ? 0 : 1)]);
            }

            bitmap.RotateFlip(Stored[orientation - 1]);
            return bitmap;
        }

        /// <summary>
        /// The quadrant colour nearest to the colour (CMYK shows in duller colours).
        /// </summary>
        private static int nearestQuadrant(Color color)
        {
            int nearest = 0;
            double best = double.MaxValue;
            for (int q = 0; q < Quadrants.Length; q++)
            {
                Color c = Quadrants[q];
                double distance = Math.Pow(c.R - color.R, 2) + Math.Pow(c.G - color.G, 2) + Math.Pow(c.B - color.B, 2);
                if (distance < best)
                {
                    best = distance;
                    nearest = q;
                }
            }

            return nearest;
        }

        [Fact]
        public void TurnedAndMirroredJpegsShowUpright()
        {
            // Orientations 1 to 8 of an RGB JPEG, and orientation 6 of a CMYK JPEG with inverted
            // samples (Adobe marker), made by the library's encoder.
            using (var doc = new PdfDocument())
            {
                var images = new PdfImage[9];
                for (int orientation = 1; orientation <= 8; orientation++)
                {
                    using (Bitmap bitmap = storedBitmap(orientation))
                        images[orientation - 1] = doc.AddImage(new MemoryStream(TestFiles.WithApp1(TestFiles.Encode(bitmap, ImageFormat.Jpeg), TestFiles.Exif(0x112, (ushort)orientation))));
                }

                using (Bitmap bitmap = storedBitmap(6))
                {
                    var cmyk = new byte[Width * Height * 4];
                    for (int i = 0; i < Width * Height; i++)
                    {
                        Color color = bitmap.GetPixel(i % bitmap.Width, i / bitmap.Width);
                        cmyk[i * 4] = color.R;
                        cmyk[i * 4 + 1] = color.G;
                        cmyk[i * 4 + 2] = color.B;
                        cmyk[i * 4 + 3] = 255;
                    }

                    var raster = new ImageRaster(bitmap.Width, bitmap.Height, 4, 8, cmyk);
                    byte[] jpeg = ImageCodecs.EncodeJpeg(doc.InternalDocument, raster, 95).ToArray();
                    images[8] = doc.AddImage(new MemoryStream(TestFiles.WithApp1(jpeg, TestFiles.Exif(0x112, 6))));
                }

                for (int i = 0; i < images.Length; i++)
                {
                    Assert.Equal(Width, images[i].Width);
                    Assert.Equal(Height, images[i].Height);
                    doc.Pages[0].Canvas.DrawImage(images[i], slotX(i), slotY(i), Width, Height, 0);
                }

                string path = TestFiles.TempPath("jpeg-orientation", "orientations.pdf");
                doc.Save(path);
                TestFiles.Qpdf("--check " + path);
                using (Bitmap page = TestFiles.Render(path))
                {
                    for (int i = 0; i < images.Length; i++)
                    {
                        for (int q = 0; q < 4; q++)
                        {
                            Color color = page.GetPixel(slotX(i) + (q % 2 * 2 + 1) * Width / 4, slotY(i) + (q / 2 * 2 + 1) * Height / 4);
                            Assert.True(nearestQuadrant(color) == q, "image " + (i + 1) + ", quadrant " + q + ": " + color);
                        }
                    }
                }
            }
        }

        [Fact]
        public void ExifDirectoryLinkedBackToItselfIsReadOnce()
        {
            byte[] exif = TestFiles.Exif(0x112, 6);
            // The link to the next directory points back at the first one, at offset 8.
            exif[exif.Length - 4] = 8;
            using (var doc = new PdfDocument())
            using (Bitmap bitmap = storedBitmap(6))
            {
                PdfImage image = doc.AddImage(new MemoryStream(TestFiles.WithApp1(TestFiles.Encode(bitmap, ImageFormat.Jpeg), exif)));
                Assert.Equal(Width, image.Width);
                Assert.Equal(Height, image.Height);
            }
        }
    }
}
