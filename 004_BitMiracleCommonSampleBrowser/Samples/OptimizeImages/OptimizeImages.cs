/*
 * Shrinks a sample PDF by reworking every painted image on each page, then saves with compact
 * options and prints both file sizes. Masks, masked images and images under 8 pixels on a side are
 * skipped. Images painted at least as large as their pixels are only recompressed. Smaller ones
 * are resampled toward their painted size, with a codec chosen by the kind of image.
 */
using System;
using System.IO;
using BitMiracle.Quaralix.Pdf;

namespace BitMiracle.Quaralix.Samples
{
    public sealed class OptimizeImages
    {
        public static void Main()
        {
            const string source = @"Sample Data/sample.pdf";
            const string result = "OptimizeImages.pdf";

            using (PdfDocument doc = new PdfDocument(source))
            {
                foreach (PdfPage page in doc.Pages)
                {
                    foreach (PdfPaintedImage painted in page.GetPaintedImages())
                    {
                        PdfImage image = painted.Image;
                        if (image.IsMask || image.Mask != null || image.Width < 8 || image.Height < 8)
                            continue;

                        // The painted size, truncated and at least 1, is the target; the floor of
                        // 1 keeps the ratio division below from dividing by zero.
                        int width = Math.Max(1, (int)painted.Bounds.Width);
                        int height = Math.Max(1, (int)painted.Bounds.Height);
                        // Either side at or above the pixel size counts as not shrunk, so
                        // resampling happens only when both sides shrink.
                        if (width >= image.Width || height >= image.Height)
                        {
                            // Shown at its own size or larger: only recompress.
                            if (image.ComponentCount == 1 && image.BitsPerComponent == 1 &&
                                image.Compression != PdfImageCompression.Group4Fax)
                            {
                                image.RecompressWithGroup4Fax();
                            }
                            else if (image.BitsPerComponent == 8 && image.ComponentCount >= 3 &&
                                     image.Compression != PdfImageCompression.Jpeg &&
                                     image.Compression != PdfImageCompression.Jpeg2000)
                            {
                                image.RecompressWithJpeg2000(10);
                            }
                        }
                        else if (image.Compression == PdfImageCompression.Group4Fax ||
                                 (image.Compression == PdfImageCompression.LZW &&
                                  image.ComponentCount == 1 && image.BitsPerComponent == 1))
                        {
                            // Bilevel images shrink by one whole factor on both sides. For
                            // example, 1000x800 painted at 300x300 gives min(3,2) = 2, so the
                            // result is 500x400. The ratio is at least 1 here because both sides
                            // shrink.
                            int ratio = Math.Min(image.Width / width, image.Height / height);
                            image.ResizeTo(image.Width / ratio, image.Height / ratio, PdfImageCompression.Group4Fax);
                        }
                        else if (image.ComponentCount >= 3 && image.BitsPerComponent == 8)
                        {
                            image.ResizeTo(width, height, PdfImageCompression.Jpeg, 50);
                        }
                        else
                        {
                            image.ResizeTo(width, height, PdfImageCompression.Flate, 9);
                        }
                    }
                }

                doc.SaveOptions.Compression = PdfCompression.Flate;
                doc.SaveOptions.UseObjectStreams = true;
                doc.SaveOptions.RemoveUnusedObjects = true;
                doc.SaveOptions.OptimizeIndirectObjects = true;
                doc.SaveOptions.WriteWithoutFormatting = true;
                doc.Save(result);
            }

            Console.WriteLine("{0}: {1} bytes; {2}: {3} bytes", source, new FileInfo(source).Length,
                result, new FileInfo(result).Length);
        }
    }
}
