/*
 * These tests open PDFs whose page trees are written by hand. They check the page count, the page
 * sizes and rotation inherited through Pages nodes, and the Info entries. They also check that
 * edits and added pages survive a save and reopen. makePdf writes each object list as a raw file
 * without a cross-reference table and lets qpdf rewrite it into a readable file. Each saved result
 * is passed to qpdf --check before it is opened again.
 */
using System;
using System.IO;
using System.Text;
using BitMiracle.Quaralix;
using BitMiracle.Quaralix.Pdf;
using Xunit;

namespace Quaralix.Tests
{
    public class DocumentTests
    {
        // Page 1 inherits MediaBox and Rotate from the root; pages 2 and 3 sit in a nested node
        // with its own MediaBox. Page 2 overrides Rotate, page 3 has a CropBox.
        private const string NestedTree =
            "%PDF-1.4\n" +
            "1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj\n" +
            "2 0 obj << /Type /Pages /Kids [3 0 R 4 0 R] /Count 3 /MediaBox [0 0 300 400] /Rotate 90 >> endobj\n" +
            "3 0 obj << /Type /Page /Parent 2 0 R >> endobj\n" +
            "4 0 obj << /Type /Pages /Parent 2 0 R /Kids [5 0 R 6 0 R] /Count 2 /MediaBox [0 0 500 600] >> endobj\n" +
            "5 0 obj << /Type /Page /Parent 4 0 R /Rotate 0 >> endobj\n" +
            "6 0 obj << /Type /Page /Parent 4 0 R /CropBox [110 220 10 20] >> endobj\n" +
            "7 0 obj << /Title (Nested tree) /Author (Quaralix) /Creator (qpdf) >> endobj\n" +
            "trailer << /Root 1 0 R /Info 7 0 R /Size 8 >>\n%%EOF\n";

        // Kids of the root: a page, a number, the same page again and a node whose Kids lead back
        // to the root before reaching a second page.
        private const string DamagedTree =
            "%PDF-1.4\n" +
            "1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj\n" +
            "2 0 obj << /Type /Pages /Kids [3 0 R 42 3 0 R 4 0 R] /Count 4 /MediaBox [0 0 300 400] >> endobj\n" +
            "3 0 obj << /Type /Page /Parent 2 0 R >> endobj\n" +
            "4 0 obj << /Type /Pages /Parent 2 0 R /Kids [2 0 R 5 0 R] /Count 2 >> endobj\n" +
            "5 0 obj << /Type /Page /Parent 4 0 R /MediaBox [0 0 50 60] >> endobj\n" +
            "trailer << /Root 1 0 R /Size 6 >>\n%%EOF\n";

        /// <summary>
        /// Every file of these tests goes under one "document" temporary folder.
        /// </summary>
        private static string tempPath(string name) => TestFiles.TempPath("document", name);

        /// <summary>
        /// Writes the objects and lets qpdf give them a proper cross-reference table.
        /// </summary>
        private static string makePdf(string name, string objects = NestedTree)
        {
            // The raw file has no cross-reference table or byte offsets. qpdf rebuilds them when
            // it rewrites the file under the .pdf name.
            string raw = tempPath(name + ".raw.pdf");
            File.WriteAllBytes(raw, Encoding.ASCII.GetBytes(objects));
            string result = tempPath(name + ".pdf");
            // The paths are quoted so that folders with spaces still form single arguments.
            TestFiles.Qpdf("\"" + raw + "\" \"" + result + "\"");
            return result;
        }

        [Fact]
        public void ReadsPagesWithInheritedAttributesAndInfo()
        {
            using (var doc = new PdfDocument(makePdf("nested")))
            {
                // The root's Count 3 includes the nested node's two pages.
                Assert.Equal(3, doc.PageCount);

                PdfPage first = doc.Pages[0];
                // Page 1 has no entries of its own, so its 300 by 400 MediaBox and Rotate 90 come
                // from the root.
                Assert.Equal(300, first.Width);
                Assert.Equal(400, first.Height);
                Assert.Equal(PdfRotation.Rotate90, first.Rotation);

                // Page 2 takes the nested node's 500-wide MediaBox, and its own Rotate 0 overrides
                // the root's 90.
                Assert.Equal(500, doc.Pages[1].Width);
                Assert.Equal(PdfRotation.None, doc.Pages[1].Rotation);

                PdfPage third = doc.Pages[2];
                // Width and Height follow the CropBox [110 220 10 20], normalised to 100 by 200,
                // while MediaBox keeps the nested node's 600 height.
                Assert.Equal(100, third.Width);
                Assert.Equal(200, third.Height);
                Assert.Equal(600, third.MediaBox.Height);
                // Rotate 90 reaches page 3 through the nested node, which sets none of its own.
                Assert.Equal(PdfRotation.Rotate90, third.Rotation);
                Assert.Same(doc, third.Document);

                Assert.Equal("Nested tree", doc.Info.Title);
                Assert.Equal("Quaralix", doc.Info.Author);
                // A key that is absent from Info reads as null.
                Assert.Null(doc.Info.Subject);
            }
        }

        [Fact]
        public void DamagedPageTreeYieldsEachReachablePageOnce()
        {
            using (var doc = new PdfDocument(makePdf("damaged", DamagedTree)))
            {
                // Count says 4, but only two pages are reached. The number 42, the second
                // reference to page 3 and the Kids entry that leads back to the root are all
                // skipped without error.
                Assert.Equal(2, doc.PageCount);
                Assert.Equal(300, doc.Pages[0].Width);
                // The second page reached is object 5, with its own 50-wide MediaBox.
                Assert.Equal(50, doc.Pages[1].Width);
            }
        }

        [Fact]
        public void ChangesToAnOpenedDocumentAreSavedAndReadBack()
        {
            string output = tempPath("creator.pdf");
            using (var doc = new PdfDocument(makePdf("creator-source")))
            {
                // The non-ASCII characters check that text strings are encoded on save and decoded
                // on read without loss.
                doc.Info.Creator = "Grüße aus Köln";
                // The new page takes the size of the last page but not the root's Rotate.
                doc.AddPage();
                // The output goes to a new path, separate from the source that was opened.
                doc.Save(output);
            }

            TestFiles.Qpdf("--check \"" + output + "\"");
            using (var doc = new PdfDocument(output))
            {
                Assert.Equal("Grüße aus Köln", doc.Info.Creator);
                Assert.Equal("Nested tree", doc.Info.Title);
                // Saving sets Producer and a ModificationDate and keeps the other Info entries,
                // such as Title.
                Assert.Equal("Quaralix.Pdf", doc.Info.Producer);
                Assert.NotNull(doc.Info.ModificationDate);
                Assert.Equal(4, doc.PageCount);
                Assert.Equal(PdfRotation.Rotate90, doc.Pages[2].Rotation);
                // The new page's 100 by 200 size is the last page's CropBox, not its 500 by 600
                // MediaBox.
                Assert.Equal(PdfRotation.None, doc.Pages[3].Rotation);
                Assert.Equal(100, doc.Pages[3].Width);
                Assert.Equal(200, doc.Pages[3].Height);
            }
        }

        [Fact]
        public void NewDocumentWithAddedPageIsValid()
        {
            string output = tempPath("new.pdf");
            using (var doc = new PdfDocument())
            {
                // AddPage appends a second page after the one that a new document already has.
                PdfPage page = doc.AddPage();
                page.Width = 200;
                page.Height = 100;
                doc.Save(output);
            }

            string check = TestFiles.Qpdf("--check \"" + output + "\"");
            Assert.Contains("No syntax or stream encoding errors found", check);
            using (var doc = new PdfDocument(output))
            {
                Assert.Equal(2, doc.PageCount);
                // The first page keeps its default width of 612.
                Assert.Equal(612, doc.Pages[0].Width);
                Assert.Equal(200, doc.Pages[1].Width);
                Assert.Equal(100, doc.Pages[1].Height);
            }
        }
    }
}
