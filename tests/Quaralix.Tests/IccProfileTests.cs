using System.Drawing;
using System.IO;
using System.Text;
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Internal;
using BitMiracle.Quaralix.Pdf.Internal.Images;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Streams;
using Xunit;

namespace Quaralix.Tests
{
    /// <summary>
    /// The ICC profiles the library embeds: a JPEG whose EXIF data names sRGB or Adobe RGB gets
    /// an ICCBased colour space over the matching profile.
    /// </summary>
    public class IccProfileTests
    {
        /// <summary>
        /// The JPEG with an APP1 Exif segment after its SOI marker: IFD0 points to an Exif IFD
        /// with the ColorSpace tag, which points to an interoperability IFD with its index.
        /// </summary>
        private static byte[] withExifColorSpace(byte[] jpeg, ushort colorSpace, string interopIndex)
        {
            var exif = new MemoryStream();
            var writer = new BinaryWriter(exif);
            writer.Write(Encoding.ASCII.GetBytes("Exif\0\0II"));
            writer.Write((ushort)42);
            writer.Write(8);
            // IFD0 at 8: the Exif IFD pointer.
            writer.Write((ushort)1);
            writer.Write((ushort)0x8769);
            writer.Write((ushort)4);
            writer.Write(1);
            writer.Write(26);
            writer.Write(0);
            // Exif IFD at 26: ColorSpace and the interoperability IFD pointer.
            writer.Write((ushort)2);
            writer.Write((ushort)0xA001);
            writer.Write((ushort)3);
            writer.Write(1);
            writer.Write((int)colorSpace);
            writer.Write((ushort)0xA005);
            writer.Write((ushort)4);
            writer.Write(1);
            writer.Write(56);
            writer.Write(0);
            // Interoperability IFD at 56: InteroperabilityIndex, four ASCII bytes.
            writer.Write((ushort)1);
            writer.Write((ushort)1);
            writer.Write((ushort)2);
            writer.Write(4);
            writer.Write(Encoding.ASCII.GetBytes(interopIndex));
            writer.Write(0);
            return TestFiles.WithApp1(jpeg, exif.ToArray());
        }

        [Fact]
        public void ExifColorSpaceGivesJpegItsIccProfile()
        {
            var red = new byte[16 * 16 * 3];
            for (int i = 0; i < red.Length; i += 3)
                red[i] = 255;

            string path = TestFiles.TempPath("icc", "exif.pdf");
            using (var doc = new PdfDocument())
            {
                byte[] jpeg = ImageCodecs.EncodeJpeg(doc.InternalDocument, new ImageRaster(16, 16, 3, 8, red), 90).ToArray();
                PdfImage srgb = doc.AddImage(new MemoryStream(withExifColorSpace(jpeg, 1, "R98\0")));
                PdfImage adobe = doc.AddImage(new MemoryStream(withExifColorSpace(jpeg, 0xFFFF, "R03\0")));

                // ColorSpace 1 is sRGB; 0xFFFF (uncalibrated) with the index R03 is Adobe RGB.
                var expected = new[] { Resources.sRGB_Color_Space_Profile, Resources.AdobeRGB1998 };
                PdfImage[] images = { srgb, adobe };
                for (int i = 0; i < images.Length; i++)
                {
                    PdfArrayImpl colorSpace = doc.InternalDocument.GetArray(images[i].InternalImage.DictionaryStream["ColorSpace"]);
                    Assert.Equal("ICCBased", doc.InternalDocument.GetName(colorSpace[0]).Value);
                    PdfStreamImpl profile = doc.InternalDocument.GetStream(colorSpace[1]);
                    Assert.Equal(3, doc.InternalDocument.GetNumber(profile["N"]).IntValue);
                    Assert.Equal(expected[i], profile.GetDecodedStream(doc.InternalDocument).ToArray());
                    doc.Pages[0].Canvas.DrawImage(images[i], 50 + i * 150, 50, 100, 100, 0);
                }

                doc.Save(path);
            }

            TestFiles.Qpdf("--check " + path);
            // The canvas measures from the top left corner: the images' centres are 100 points down.
            using (Bitmap page = TestFiles.Render(path))
            {
                for (int i = 0; i < 2; i++)
                {
                    Color color = page.GetPixel(100 + i * 150, 100);
                    Assert.True(color.R > 200 && color.G < 80 && color.B < 80, "image " + i + ": " + color);
                }
            }
        }
    }
}
