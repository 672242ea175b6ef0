/*
 * Reads a PDF named on the command line, shrinks or recompresses the images painted on its pages,
 * trims fonts, writes a compacted copy and prints both file sizes. run first calls parseArgs,
 * which fills the file and password fields. Only if that succeeds does run open the source with
 * that password. Each painted image is judged by the size it takes on the page against its pixel
 * size: images not drawn smaller in both directions are only recompressed, and the rest are
 * resampled down. Any exception during processing is caught, and only its message is printed.
 */
using System;
using System.IO;
using BitMiracle.Quaralix;
using BitMiracle.Quaralix.Pdf;

namespace optimizer
{
    class Optimizer
    {
        /// <summary>
        /// Filled by parseArgs; both file fields must be non-empty before run opens anything, while
        /// the password field may stay empty.
        /// </summary>
        private string m_sourceFile = string.Empty;
        private string m_outFile = string.Empty;
        private string m_passsword = string.Empty;

        public Optimizer()
        {
        }

        private void printHelp()
        {
            Console.WriteLine("--source <source_file_name.pdf> --out <out_file_name_pdf> --password <owner_password_for_source_file>");
        }
        /// <summary>
        /// Accepts options in any letter case with one or two leading dashes, each followed by its
        /// value; a later repeat of an option overwrites the earlier value. It prints help and
        /// returns false on too few arguments, a missing value, an unknown token, or a missing
        /// source or output.
        /// </summary>
        private bool parseArgs(string[] args)
        {
            // Four tokens is the count of the two required option/value pairs; the password pair
            // is optional.
            if (args.Length < 4)
            {
                printHelp();
                return false;
            }

            for (int i = 0; i < args.Length; ++i)
            {
                string opt = args[i].ToLower();
                bool isKnown = opt == "--source" || opt == "-source"
                    || opt == "--out" || opt == "-out"
                    || opt == "--password" || opt == "-password";
                // Stops an option given as the last token from reading past the end of the array.
                if (isKnown && i + 1 >= args.Length)
                {
                    printHelp();
                    return false;
                }

                if (opt == "--source" || opt == "-source")
                {
                    m_sourceFile = args[i + 1];
                    ++i;
                }
                else if (opt == "--out" || opt == "-out")
                {
                    m_outFile = args[i + 1];
                    ++i;
                }
                else if (opt == "--password" || opt == "-password")
                {
                    m_passsword = args[i + 1];
                    ++i;
                }
                else
                {
                    printHelp();
                    return false;
                }
            }

            if (string.IsNullOrEmpty(m_sourceFile) || string.IsNullOrEmpty(m_outFile))
            {
                printHelp();
                return false;
            }

            return true;
        }
        public void run(string[] args)
        {
            if (!parseArgs(args))
                return;

            LicenseManager.AddLicenseData("YOUR-LICENSE-KEY");

            try
            {
                Console.WriteLine("Source file:{0}", m_sourceFile);
                // The password is masked on screen, so this line only shows whether one was given.
                Console.WriteLine("Password:{0}", string.IsNullOrEmpty(m_passsword) ? string.Empty : "********");
                using (PdfDocument doc = new PdfDocument(m_sourceFile, m_passsword))
                {
                    foreach (PdfPage page in doc.Pages)
                    {
                        foreach (PdfPaintedImage pi in page.GetPaintedImages())
                        {
                            PdfImage img = pi.Image;

                            // Ignore mask images and images smaller than 8x8
                            if (img.IsMask
                                || img.Mask != null
                                || img.Width < 8
                                || img.Height < 8)
                            {
                                continue;
                            }

                            // Truncating the drawn size can give zero, so the floor of one keeps
                            // target sizes valid and keeps the later division from dividing by
                            // zero.
                            int optimalWidth = Math.Max(1, (int)pi.Bounds.Width);
                            int optimalHeight = Math.Max(1, (int)pi.Bounds.Height);
                            // If the image is not drawn smaller in both directions, it is
                            // recompressed without resampling. For example, 50x200 pixels drawn at
                            // 80x100 takes this path because 80 >= 50.
                            if (optimalWidth >= img.Width || optimalHeight >= img.Height)
                            {
                                // Bilevel images go to Group 4 fax, and 8-bit images with three or
                                // more components that are not already JPEG or JPEG 2000 go to
                                // JPEG 2000; anything else is left untouched.
                                if ((img.ComponentCount == 1) && (img.BitsPerComponent == 1) && (img.Compression != PdfImageCompression.Group4Fax))
                                {
                                    img.RecompressWithGroup4Fax();
                                }
                                else if ((img.BitsPerComponent == 8)
                                        && (img.ComponentCount >= 3)
                                        && (img.Compression != PdfImageCompression.Jpeg)
                                        && (img.Compression != PdfImageCompression.Jpeg2000))
                                {
                                    img.RecompressWithJpeg2000(10);
                                }
                            }
                            else if (img.Compression == PdfImageCompression.Group4Fax
                                     || (img.Compression == PdfImageCompression.LZW
                                         && img.ComponentCount == 1
                                         && img.BitsPerComponent == 1))
                            {
                                // Both quotients are at least 1 here because the drawn size is
                                // below the pixel size in each direction. Dividing both sides by
                                // one whole ratio keeps the aspect: 400x300 drawn at 100x150 gives
                                // min(4,2) = 2, so the result is 200x150 pixels.
                                int densityRatio = Math.Min(img.Width / optimalWidth, img.Height / optimalHeight);
                                img.ResizeTo(img.Width / densityRatio, img.Height / densityRatio, PdfImageCompression.Group4Fax);
                            }
                            else if ((img.ComponentCount >= 3) && (img.BitsPerComponent == 8))
                            {
                                // Colour 8-bit images are resampled to the drawn size as JPEG;
                                // every other image falls through to Flate.
                                img.ResizeTo(optimalWidth, optimalHeight, PdfImageCompression.Jpeg, 50);
                            }
                            else
                            {
                                img.ResizeTo(optimalWidth, optimalHeight, PdfImageCompression.Flate, 9);
                            }
                        }
                    }

                    // These options apply to the whole file when Save is called below.
                    doc.SaveOptions.Compression = PdfCompression.Flate;
                    doc.SaveOptions.UseObjectStreams = true;
                    doc.SaveOptions.RemoveUnusedObjects = true;
                    doc.SaveOptions.OptimizeIndirectObjects = true;
                    doc.SaveOptions.WriteWithoutFormatting = true;
                    doc.Info.Creator = "PDF Candy Desktop";

                    // Duplicates are merged before the loop so each remaining font is checked
                    // once, and fonts with either listed name are unembedded.
                    doc.ReplaceDuplicateFonts();
                    foreach (PdfFont font in doc.GetFonts())
                    {
                        if (font.Name == "Arial" || font.Name == "Verdana")
                            font.Unembed();
                    }

                    doc.Save(m_outFile);
                }
                // Sizes are read after the document block closes; if saving throws, these lines
                // are skipped.
                long sourceLen = new FileInfo(m_sourceFile).Length;
                long compLen = new FileInfo(m_outFile).Length;
                string strOut = string.Format("Original file size: {0} bytes;\r\nCompressed file size: {1} bytes", sourceLen, compLen);
                Console.WriteLine(strOut);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
