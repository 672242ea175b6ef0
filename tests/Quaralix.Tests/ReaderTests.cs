/*
 * Checks how files are read when they go beyond one plain cross-reference table. The cases are
 * incremental updates, cross-reference and object streams, AES-encrypted object streams, hybrid
 * files with /XRefStm, wrong stream lengths and damaged cross-reference data. Files are built as
 * Latin-1 text from object strings, through TestFiles.AppendSection or by hand, or are produced by
 * qpdf from the file makeSimplePdf writes. Each file is saved to a temp folder and opened with
 * PdfDocument or ObjectProvider. Each test then checks a page size, page count or /Title that only
 * a correct read can give.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Internal.Core;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using Xunit;

namespace Quaralix.Tests
{
    public class ReaderTests
    {
        /// <summary>
        /// Object 1, whose /Pages points at object 2.
        /// </summary>
        private const string Catalog = "<< /Type /Catalog /Pages 2 0 R >>";
        /// <summary>
        /// Object 2 lists page 3, matching the /Parent 2 0 R that page writes.
        /// </summary>
        private const string Pages = "<< /Type /Pages /Kids [3 0 R] /Count 1 >>";

        /// <summary>
        /// The invariant culture keeps the written numbers independent of the current culture.
        /// </summary>
        private static string page(int width, int height)
        {
            return string.Format(CultureInfo.InvariantCulture,
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0} {1}] >>", width, height);
        }

        private static string tempPath(string name) => TestFiles.TempPath("reader", name);

        /// <summary>
        /// Latin-1 writes each char as one byte, so positions counted in the StringBuilder match
        /// byte offsets in the file.
        /// </summary>
        private static string writeFile(string name, StringBuilder pdf)
        {
            string path = tempPath(name);
            File.WriteAllBytes(path, TestFiles.Latin1.GetBytes(pdf.ToString()));
            return path;
        }

        /// <summary>
        /// Writes catalog, pages, a 200 x 300 page and an info dictionary as objects 1 to 4. The
        /// title goes into the literal string unescaped, so it must not hold parentheses or
        /// backslashes.
        /// </summary>
        private static string makeSimplePdf(string name, string title)
        {
            var pdf = new StringBuilder("%PDF-1.4\n");
            TestFiles.AppendSection(pdf, new SortedDictionary<int, string>
            {
                { 1, Catalog }, { 2, Pages }, { 3, page(200, 300) }, { 4, "<< /Title (" + title + ") >>" },
            }, "<< /Size 5 /Root 1 0 R /Info 4 0 R >>");
            return writeFile(name, pdf);
        }

        [Fact]
        public void IncrementalUpdateWinsOverTheOlderSection()
        {
            var pdf = new StringBuilder("%PDF-1.4\n");
            // The position this returns is used as the update's /Prev.
            long first = TestFiles.AppendSection(pdf, new SortedDictionary<int, string>
            {
                { 1, Catalog }, { 2, Pages }, { 3, page(200, 300) }, { 4, "<< /Title (Old) >>" },
            }, "<< /Size 5 /Root 1 0 R /Info 4 0 R >>");

            // The update replaces the page and the info dictionary; its table has the subsections
            // "0 1" and "3 2", and its trailer leaves /Root to the older one.
            TestFiles.AppendSection(pdf, new SortedDictionary<int, string>
            {
                { 3, page(400, 500) }, { 4, "<< /Title (New) >>" },
            }, "<< /Size 5 /Info 4 0 R /Prev " + first + " >>");

            // The 400 x 500 size and "New" come only from the update. The page count needs the
            // catalog and page tree, which are found through /Prev.
            using (var doc = new PdfDocument(writeFile("incremental.pdf", pdf)))
            {
                Assert.Equal(1, doc.PageCount);
                Assert.Equal(400, doc.Pages[0].Width);
                Assert.Equal(500, doc.Pages[0].Height);
                Assert.Equal("New", doc.Info.Title);
            }
        }

        [Fact]
        public void ReadsCrossReferenceStreamAndObjectStreams()
        {
            string compressed = tempPath("objstm.pdf");
            // qpdf packs the objects into object streams indexed by a cross-reference stream.
            TestFiles.Qpdf("--object-streams=generate \"" + makeSimplePdf("objstm-source.pdf", "Packed") + "\" \"" + compressed + "\"");
            // No xref keyword at a line start shows that no classic table remains.
            Assert.DoesNotContain("\nxref", File.ReadAllText(compressed, TestFiles.Latin1));

            using (var doc = new PdfDocument(compressed))
            {
                Assert.Equal(1, doc.PageCount);
                Assert.Equal(300, doc.Pages[0].Height);
                Assert.Equal("Packed", doc.Info.Title);
                // Reading a file with object streams turns UseObjectStreams on, so a later save
                // keeps them.
                Assert.True(doc.SaveOptions.UseObjectStreams);
            }
        }

        [Fact]
        public void EncryptedObjectStreamsAreDecryptedAsStreams()
        {
            string encrypted = tempPath("objstm-aes.pdf");
            TestFiles.Qpdf("--object-streams=generate --encrypt user owner 128 --use-aes=y -- \"" +
                makeSimplePdf("objstm-aes-source.pdf", "Hidden") + "\" \"" + encrypted + "\"");

            // The document opens with the user password given to qpdf, and the page and /Title
            // inside the encrypted object stream must decrypt.
            using (var doc = new PdfDocument(encrypted, "user"))
            {
                Assert.Equal(200, doc.Pages[0].Width);
                Assert.Equal("Hidden", doc.Info.Title);
            }
        }

        [Fact]
        public void HybridFileReadsObjectsListedOnlyInItsXRefStm()
        {
            // Object 3 (the page) is in the object stream 5; the table lists it as free, and only
            // the cross-reference stream 6 named by /XRefStm says where it is.
            string pageObject = page(250, 350);
            // The object stream header pairs object number 3 with offset 0. Its length becomes
            // /First, where the first object starts.
            string header = "3 0 ";
            var pdf = new StringBuilder("%PDF-1.5\n");
            var offsets = new Dictionary<int, long>();
            offsets[1] = pdf.Length;
            pdf.Append("1 0 obj\n" + Catalog + "\nendobj\n");
            offsets[2] = pdf.Length;
            pdf.Append("2 0 obj\n" + Pages + "\nendobj\n");
            offsets[5] = pdf.Length;
            pdf.AppendFormat(CultureInfo.InvariantCulture,
                "5 0 obj\n<< /Type /ObjStm /N 1 /First {0} /Length {1} >>\nstream\n{2}{3}\nendstream\nendobj\n",
                header.Length, header.Length + pageObject.Length, header, pageObject);

            // Rows of /W [1 2 1] for objects 3 and 5: type 2 (stream 5, index 0), type 1.
            offsets[6] = pdf.Length;
            // With /W [1 2 1] each row is 4 bytes: a type, a 2-byte big-endian field and a 1-byte
            // field. Object 3 is type 2 in stream 00 05 at index 0. Object 5 is type 1 with its
            // offset split into high and low bytes, so that offset must stay below 65536.
            string rows = new string(new[]
            {
                (char)2, (char)0, (char)5, (char)0,
                (char)1, (char)(offsets[5] >> 8), (char)(offsets[5] & 0xFF), (char)0,
            });
            pdf.AppendFormat(CultureInfo.InvariantCulture,
                "6 0 obj\n<< /Type /XRef /Size 7 /W [1 2 1] /Index [3 1 5 1] /Length {0} >>\nstream\n{1}\nendstream\nendobj\n",
                rows.Length, rows);

            // The classic table covers objects 0 to 3, with 1 and 2 in use and 3 marked free. Only
            // /XRefStm says where object 3 is, and /Size 7 counts objects 0 to 6.
            long xref = pdf.Length;
            pdf.Append("xref\n0 4\n0000000000 65535 f \n");
            pdf.AppendFormat(CultureInfo.InvariantCulture, "{0:D10} 00000 n \n{1:D10} 00000 n \n", offsets[1], offsets[2]);
            pdf.Append("0000000000 00000 f \n");
            pdf.AppendFormat(CultureInfo.InvariantCulture,
                "trailer\n<< /Size 7 /Root 1 0 R /XRefStm {0} >>\nstartxref\n{1}\n%%EOF\n", offsets[6], xref);

            using (var doc = new PdfDocument(writeFile("hybrid.pdf", pdf)))
            {
                Assert.Equal(1, doc.PageCount);
                Assert.Equal(250, doc.Pages[0].Width);
            }
        }

        [Fact]
        public void StreamDataEndsAtEndstreamWhenLengthIsWrong()
        {
            // Stream 4 has a /Length past its data; stream 5 takes its /Length from object 6.
            var pdf = new StringBuilder("%PDF-1.4\n");
            // Stream 4 claims 99 bytes past its data. Stream 5's data "endstream inside" is 16
            // bytes, the value object 6 holds.
            TestFiles.AppendSection(pdf, new SortedDictionary<int, string>
            {
                { 1, Catalog }, { 2, Pages }, { 3, page(200, 300) },
                { 4, "<< /Length 99 >>\nstream\nHello\r\nendstream" },
                { 5, "<< /Length 6 0 R >>\nstream\nendstream inside\nendstream" },
                { 6, "16" },
            }, "<< /Size 7 /Root 1 0 R >>");

            using (var stream = new MemoryStream(TestFiles.Latin1.GetBytes(pdf.ToString())))
            using (var provider = new ObjectProvider(null, null, stream))
            {
                var wrongLength = (PdfStreamImpl)provider.GetObject(4);
                // The read stops at endstream, and the CRLF before it is not part of the data,
                // leaving "Hello".
                Assert.Equal("Hello", TestFiles.Latin1.GetString(((MemoryStream)wrongLength.GetDecodedStream(provider)).ToArray()));

                var indirectLength = (PdfStreamImpl)provider.GetObject(5);
                // The /Length of 16, resolved through object 6, keeps all of "endstream inside",
                // so the keyword inside the data does not cut it short.
                Assert.Equal("endstream inside", TestFiles.Latin1.GetString(((MemoryStream)indirectLength.GetDecodedStream(provider)).ToArray()));
            }
        }

        [Theory]
        [InlineData("offsets")]
        [InlineData("startxref")]
        public void DamagedCrossReferenceIsRebuiltByScanning(string damage)
        {
            string text = File.ReadAllText(makeSimplePdf("damaged-source.pdf", "Scanned"), TestFiles.Latin1);
            if (damage == "offsets")
            {
                // Every in-use entry points 3 bytes too far.
                int xref = text.LastIndexOf("xref\n", StringComparison.Ordinal);
                // The table runs from the last xref keyword to the end of the file, trailer and
                // startxref included.
                var table = new StringBuilder(text.Substring(xref));
                string[] lines = table.ToString().Split('\n');
                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i].EndsWith(" n ", StringComparison.Ordinal))
                    {
                        // Each entry starts with a 10-digit offset. Adding 3 and writing it back
                        // with D10 keeps the entry width.
                        long offset = long.Parse(lines[i].Substring(0, 10), CultureInfo.InvariantCulture) + 3;
                        lines[i] = offset.ToString("D10", CultureInfo.InvariantCulture) + lines[i].Substring(10);
                    }
                }

                text = text.Substring(0, xref) + string.Join("\n", lines);
            }
            else
            {
                // Cutting at the last startxref removes the pointer to the table and the %%EOF
                // marker.
                text = text.Substring(0, text.LastIndexOf("startxref", StringComparison.Ordinal));
            }

            string path = tempPath("damaged-" + damage + ".pdf");
            File.WriteAllBytes(path, TestFiles.Latin1.GetBytes(text));
            // Both damages must give the same document, so the reader has to rebuild the object
            // locations by scanning the file.
            using (var doc = new PdfDocument(path))
            {
                Assert.Equal(1, doc.PageCount);
                Assert.Equal(300, doc.Pages[0].Height);
                Assert.Equal("Scanned", doc.Info.Title);
            }
        }
    }
}
