/*
 * These tests check the standard security handler against qpdf in both directions. Files that qpdf
 * encrypts with 40-bit RC4, 128-bit RC4, 128-bit AES and 256-bit AES must open with either the
 * user or the owner password, with strings and streams decrypted. Files saved here with each
 * algorithm must be accepted by qpdf under either password and report the expected revision. A
 * wrong or missing password must raise IncorrectPasswordException.
 */
using System;
using System.IO;
using System.Text;
using BitMiracle.Quaralix.Pdf;
using Xunit;

namespace Quaralix.Tests
{
    public class EncryptionTests
    {
        /// <summary>
        /// /Length 32 is exactly the byte count of the content line "BT /F1 12 Tf (Hidden text) Tj
        /// ET".
        /// </summary>
        private const string Source =
            "%PDF-1.4\n" +
            "1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj\n" +
            "2 0 obj << /Type /Pages /Kids [3 0 R] /Count 1 >> endobj\n" +
            "3 0 obj << /Type /Page /Parent 2 0 R /MediaBox [0 0 200 200] /Contents 4 0 R >> endobj\n" +
            "4 0 obj << /Length 32 >> stream\nBT /F1 12 Tf (Hidden text) Tj ET\nendstream endobj\n" +
            "5 0 obj << /Title (Secret title) >> endobj\n" +
            "trailer << /Root 1 0 R /Info 5 0 R /Size 6 >>\n%%EOF\n";

        private static string tempPath(string name) => TestFiles.TempPath("encryption", name);

        [Theory]
        [InlineData("40")]
        [InlineData("128 --use-aes=n")]
        [InlineData("128 --use-aes=y")]
        [InlineData("256")]
        public void OpensQpdfEncryptedFileWithEitherPasswordAndRefusesOthers(string keyOptions)
        {
            // Spaces, dashes and equals signs are removed, so "128 --use-aes=y" becomes
            // "128useaesy", which gives each case its own file name.
            string name = keyOptions.Replace(" ", "").Replace("-", "").Replace("=", "");
            string raw = tempPath("source.raw.pdf");
            File.WriteAllBytes(raw, Encoding.ASCII.GetBytes(Source));
            string encrypted = tempPath("qpdf-" + name + ".pdf");
            // qpdf takes the user password, then the owner password, then the key length and
            // options, up to "--". --allow-weak-crypto is needed for the RC4 cases.
            TestFiles.Qpdf("--allow-weak-crypto --encrypt user owner " + keyOptions + " -- \"" + raw + "\" \"" + encrypted + "\"");

            foreach (string password in new[] { "user", "owner" })
            {
                // Both passwords write the same decrypted copy; each copy is checked before the
                // next password is tried.
                string saved = tempPath("decrypted-" + name + ".pdf");
                using (var doc = new PdfDocument(encrypted, password))
                {
                    // A string (StrF) and, through the saved copy, a stream (StmF).
                    Assert.Equal("Secret title", doc.Info.Title);
                    doc.Save(saved);
                }

                // The content operators are found in the saved copy, so the content stream was
                // decrypted when the file was opened.
                Assert.Contains("(Hidden text) Tj", TestFiles.QdfText(saved));
            }

            Assert.Throws<IncorrectPasswordException>(() => new PdfDocument(encrypted, "wrong"));
            // Opening with no password also fails, because the user password here is not empty.
            Assert.Throws<IncorrectPasswordException>(() => new PdfDocument(encrypted));
        }

        [Theory]
        [InlineData(PdfEncryptionAlgorithm.Rc4Key40, 2)]
        [InlineData(PdfEncryptionAlgorithm.Rc4Key128, 3)]
        [InlineData(PdfEncryptionAlgorithm.Aes128, 4)]
        [InlineData(PdfEncryptionAlgorithm.Aes256, 6)]
        public void SavesEncryptedFileThatQpdfOpensWithEitherPassword(PdfEncryptionAlgorithm algorithm, int revision)
        {
            string output = tempPath("saved-" + algorithm + ".pdf");
            using (var doc = new PdfDocument())
            {
                doc.AddPage();
                doc.Info.Creator = "Encrypted creator";
                // The handler takes the owner password first, then the user password, which is the
                // reverse of qpdf's --encrypt order.
                using (var stream = File.Create(output))
                    doc.Save(stream, new PdfSaveOptions { EncryptionHandler = new PdfEncryptionHandler("owner", "user", algorithm) });
            }

            string owner = TestFiles.Qpdf("--show-encryption --password=owner \"" + output + "\"");
            // qpdf prints the revision as "R = n". The owner password must be recognised as the
            // owner password, not merely accepted.
            Assert.Contains("R = " + revision, owner);
            Assert.Contains("Supplied password is owner password", owner);
            Assert.Contains("Supplied password is user password", TestFiles.Qpdf("--show-encryption --password=user \"" + output + "\""));
            Assert.Contains("No syntax or stream encoding errors found", TestFiles.Qpdf("--check --password=user \"" + output + "\""));

            string decrypted = tempPath("saved-" + algorithm + ".qdf.pdf");
            // The qdf copy is written uncompressed and decrypted, so the Creator string can be
            // searched as plain Latin-1 text.
            TestFiles.Qpdf("--qdf --password=user \"" + output + "\" \"" + decrypted + "\"");
            Assert.Contains("(Encrypted creator)", File.ReadAllText(decrypted, TestFiles.Latin1));

            using (var doc = new PdfDocument(output, "user"))
                Assert.Equal("Encrypted creator", doc.Info.Creator);

            // A password that matches neither stored password is refused.
            Assert.Throws<IncorrectPasswordException>(() => new PdfDocument(output, "owner2"));
        }
    }
}
