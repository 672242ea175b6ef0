/*
 * Tests for saving a PDF. Each test builds a small three-page source file from the object table,
 * opens it with PdfDocument, saves it with chosen options, and then inspects the result with qpdf
 * and as raw text. save sets options on the document's own SaveOptions and requires qpdf --check
 * to pass. saveWith passes a separate options object to Save(stream, options) and leaves every
 * check to the test. makeSource rewrites the source file on each call, so every save starts from
 * the same input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using BitMiracle.Quaralix.Pdf;
using Xunit;

namespace Quaralix.Tests
{
    public class WriterTests
    {
        // Three pages that inherit their media box and fonts from the page tree; pages 2 and 3
        // have equal content streams (8 and 10); object 11 is not reachable; the document opens
        // with its outline shown.
        private static readonly SortedDictionary<int, string> Objects = new SortedDictionary<int, string>
        {
            { 1, "<< /Type /Catalog /Pages 2 0 R /Outlines 9 0 R /PageMode /UseOutlines >>" },
            { 2, "<< /Type /Pages /Kids [3 0 R 4 0 R 5 0 R] /Count 3 /MediaBox [0 0 200 200] /Resources << /Font << /F1 6 0 R >> >> >>" },
            { 3, "<< /Type /Page /Parent 2 0 R /Contents 7 0 R >>" },
            { 4, "<< /Type /Page /Parent 2 0 R /Contents 8 0 R >>" },
            { 5, "<< /Type /Page /Parent 2 0 R /Contents 10 0 R >>" },
            { 6, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" },
            { 7, "<< /Length 39 >> stream\nBT /F1 24 Tf 20 100 Td (Page one) Tj ET\nendstream" },
            { 8, "<< /Length 40 >> stream\nBT /F1 24 Tf 20 100 Td (Same page) Tj ET\nendstream" },
            { 9, "<< /Type /Outlines /First 12 0 R /Last 12 0 R /Count 1 >>" },
            { 10, "<< /Length 40 >> stream\nBT /F1 24 Tf 20 100 Td (Same page) Tj ET\nendstream" },
            { 11, "<< /Unused true >>" },
            { 12, "<< /Title (One) /Parent 9 0 R /Dest [3 0 R /Fit] >>" },
            { 13, "<< /Title (Writer) >>" },
        };

        /// <summary>
        /// Names include the theory argument where a test runs twice, so the two cases write
        /// different files.
        /// </summary>
        private static string tempPath(string name) => TestFiles.TempPath("writer", name);

        private static void assertQpdfAccepts(string args)
        {
            string output;
            // The assertion message carries qpdf's output, so a failing check shows qpdf's own
            // complaint.
            Assert.True(TestFiles.RunQpdf(args, out output) == 0, "qpdf " + args + ": " + output);
        }

        /// <summary>
        /// Writes the objects with a cross-reference table.
        /// </summary>
        private static string makeSource()
        {
            var text = new StringBuilder("%PDF-1.4\n");
            // /Size 14 is one more than the highest object number, 13. /Info points at object 13,
            // which supplies the title read back in the encryption test.
            TestFiles.AppendSection(text, Objects, "<< /Root 1 0 R /Info 13 0 R /Size 14 >>");
            string result = tempPath("source.pdf");
            File.WriteAllBytes(result, Encoding.ASCII.GetBytes(text.ToString()));
            return result;
        }

        private static string save(string name, Action<PdfSaveOptions> setOptions)
        {
            string output = tempPath(name);
            // makeSource runs again here, so each saved file comes from a freshly written source.
            using (var doc = new PdfDocument(makeSource()))
            {
                // Options are changed on the opened document itself before Save(output) uses them.
                setOptions(doc.SaveOptions);
                doc.Save(output);
            }

            // Every file saved through this helper must pass qpdf --check before the test inspects
            // it.
            assertQpdfAccepts("--check \"" + output + "\"");
            return output;
        }

        private static string saveWith(string name, PdfSaveOptions options)
        {
            string output = tempPath(name);
            // No qpdf check happens here, because an encrypted result needs a password that a
            // plain check lacks.
            using (var doc = new PdfDocument(makeSource()))
            using (var stream = File.Create(output))
                doc.Save(stream, options);

            return output;
        }

        private static string latin1(string path)
        {
            return TestFiles.Latin1.GetString(File.ReadAllBytes(path));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ObjectStreamsGiveCrossReferenceStream(bool useObjectStreams)
        {
            // The output files are named, for example, objstm-False.pdf and objstm-True.pdf.
            string output = save("objstm-" + useObjectStreams + ".pdf", o => o.UseObjectStreams = useObjectStreams);

            string xref;
            TestFiles.RunQpdf("--show-xref \"" + output + "\"", out xref);
            // Objects packed into object streams appear in qpdf's xref listing as compressed. Such
            // files end with a /Type/XRef stream instead of a classic trailer keyword.
            Assert.Equal(useObjectStreams, xref.Contains(": compressed"));
            Assert.Equal(useObjectStreams, latin1(output).Contains("/Type/XRef"));
            Assert.Equal(!useObjectStreams, latin1(output).Contains("\ntrailer\n"));
        }

        [Fact]
        public void UnusedObjectsAreDroppedAndEqualObjectsMerged()
        {
            // With no compression the stream text stays searchable. Object 11 is unreachable from
            // the catalog and info, so it goes. Objects 8 and 10 are identical, so only one copy
            // of (Same page) is left.
            string optimized = latin1(save("optimized.pdf", o => o.Compression = PdfCompression.None));
            Assert.DoesNotContain("/Unused", optimized);
            Assert.Single(Regex.Matches(optimized, @"\(Same page\)"));

            string kept = latin1(save("kept.pdf", o =>
            {
                o.Compression = PdfCompression.None;
                o.RemoveUnusedObjects = false;
                o.OptimizeIndirectObjects = false;
            }));
            Assert.Contains("/Unused", kept);
            // With both options off, object 11 stays and both equal streams are kept, giving two
            // matches.
            Assert.Equal(2, Regex.Matches(kept, @"\(Same page\)").Count);
        }

        [Fact]
        public void FormattingIsWrittenOnlyWhenAsked()
        {
            // Empty options mean defaults. By default dictionaries are written without line
            // breaks, for example /Type/Catalog.
            string compact = latin1(save("compact.pdf", o => { }));
            Assert.Contains("/Type/Catalog", compact);
            Assert.DoesNotContain("\n/Type", compact);

            string formatted = latin1(save("formatted.pdf", o => o.WriteWithoutFormatting = false));
            // Turning formatting on puts each key on its own line.
            Assert.Contains("\n/Type /Catalog\n", formatted);
        }

        [Fact]
        public void FlateCompressesUncompressedStreams()
        {
            string output = latin1(save("flate.pdf", o => o.Compression = PdfCompression.Flate));
            // The source streams had no filter. After Flate compression their literal text no
            // longer shows in the raw bytes.
            Assert.DoesNotContain("(Page one)", output);
            Assert.Contains("/FlateDecode", output);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LinearizedSaveIsAcceptedByQpdf(bool encrypted)
        {
            // The test saves through saveWith because an encrypted file would fail the
            // password-less check in save.
            var options = new PdfSaveOptions { Linearize = true, UseObjectStreams = true };
            if (encrypted)
                options.EncryptionHandler = new PdfEncryptionHandler("owner", "user");

            string output = saveWith("linearized-" + encrypted + ".pdf", options);
            // The trailing space lets the password prefix join the next qpdf argument.
            string password = encrypted ? "--password=user " : "";

            string check;
            Assert.True(TestFiles.RunQpdf(password + "--check-linearization \"" + output + "\"", out check) == 0, check);
            Assert.Contains("no linearization errors", check);
            assertQpdfAccepts(password + "--check \"" + output + "\"");
        }

        [Fact]
        public void EncryptedSaveWithObjectStreamsOpensOnlyWithPassword()
        {
            string output = saveWith("encrypted.pdf", new PdfSaveOptions
            {
                EncryptionHandler = new PdfEncryptionHandler("owner", "user"),
                Compression = PdfCompression.None,
                UseObjectStreams = true,
            });

            string check;
            // Without a password, qpdf fails and reports an invalid password.
            Assert.NotEqual(0, TestFiles.RunQpdf("--check \"" + output + "\"", out check));
            Assert.Contains("invalid password", check);
            assertQpdfAccepts("--password=user --check \"" + output + "\"");
            // Encryption hides stream text even though compression is off.
            Assert.DoesNotContain("(Page one)", latin1(output));

            // Opening without a password throws. With the user password, the title from object 13
            // and all 3 pages come back.
            Assert.Throws<IncorrectPasswordException>(() => new PdfDocument(output));
            using (var doc = new PdfDocument(output, "user"))
            {
                Assert.Equal("Writer", doc.Info.Title);
                Assert.Equal(3, doc.PageCount);
            }
        }
    }
}
