using System.Collections.Generic;
using System.IO;
using System.Text;
using BitMiracle.LibTiff.Classic;
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Internal.Images.TiffRelated;
using Xunit;

namespace Quaralix.Tests
{
    /// <summary>
    /// Rules of writing object streams and of reading TIFF files: an object stream's header stays
    /// apart from a first object that is a number, and tiles smaller than the image are read into
    /// their places.
    /// </summary>
    public class ObjectStreamAndTiledImageTests
    {
        [Fact]
        public void ObjectStreamHeaderIsSeparatedFromAFirstObjectThatIsANumber()
        {
            // Object 1, the first object stored, is the number the page's /Rotate refers to.
            var objects = new SortedDictionary<int, string>
            {
                { 1, "0" },
                { 2, "<< /Type /Catalog /Pages 3 0 R >>" },
                { 3, "<< /Type /Pages /Kids [4 0 R] /Count 1 /MediaBox [0 0 200 200] >>" },
                { 4, "<< /Type /Page /Parent 3 0 R /Rotate 1 0 R /Contents 5 0 R >>" },
                { 5, TestFiles.Stream("", "10 10 m 190 190 l S") },
            };
            var source = new StringBuilder("%PDF-1.7\n");
            TestFiles.AppendSection(source, objects, "<< /Size 6 /Root 2 0 R >>");

            string path = TestFiles.TempPath("ObjectStreamAndTiledImageTests", "number-first.pdf");
            using (var doc = new PdfDocument(new MemoryStream(TestFiles.Latin1.GetBytes(source.ToString()))))
            {
                doc.SaveOptions.UseObjectStreams = true;
                doc.Save(path);
            }

            string output;
            Assert.True(TestFiles.RunQpdf("--check " + path, out output) == 0, output);
        }

        [Fact]
        public void UncompressedTiffWithSmallTilesIsAdded()
        {
            // 20 x 20 pixels in four uncompressed 16 x 16 tiles, each tile in its own grey.
            var file = new MemoryStream();
            using (Tiff tif = Tiff.ClientOpen("tiles", "w", null, new TiffAlwaysOpenStream(file), new TiffErrorHandler()))
            {
                tif.SetField(TiffTag.IMAGEWIDTH, 20);
                tif.SetField(TiffTag.IMAGELENGTH, 20);
                tif.SetField(TiffTag.BITSPERSAMPLE, 8);
                tif.SetField(TiffTag.SAMPLESPERPIXEL, 3);
                tif.SetField(TiffTag.COMPRESSION, Compression.NONE);
                tif.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                tif.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                tif.SetField(TiffTag.TILEWIDTH, 16);
                tif.SetField(TiffTag.TILELENGTH, 16);
                for (int tile = 0; tile < 4; tile++)
                {
                    byte[] samples = new byte[16 * 16 * 3];
                    for (int i = 0; i < samples.Length; i++)
                        samples[i] = (byte)(tile * 80);

                    tif.WriteEncodedTile(tile, samples, samples.Length);
                }

                tif.WriteDirectory();
            }

            using (var doc = new PdfDocument())
            {
                byte[] pixels = doc.AddImage(new MemoryStream(file.ToArray())).InternalImage.GetRgbPixels();
                Assert.Equal(new byte[] { 0, 80, 160, 240 }, new[] { pixels[0], pixels[17 * 3], pixels[17 * 20 * 3], pixels[(17 * 20 + 17) * 3] });
            }
        }
    }
}
