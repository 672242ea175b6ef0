/*
 * Tests the sample extractor and the sample runner, each test in its own empty folder under the
 * temp path that Dispose deletes afterwards. The extractor lists the shipped samples and writes
 * their files or only their sample data into that folder. The runner compiles C# source with
 * CSharpCodeProvider and calls the Main of the named class with the folder as working directory.
 * The outputs are then checked with qpdf, pdftotext and a bitmap load.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using BitMiracle.Common.SampleBrowser;
using Microsoft.CSharp;
using Xunit;

namespace Quaralix.Tests
{
    [Collection("Samples")]
    public class SampleBrowserTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh GUID-named folder
        /// and no test sees another's output.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public void Dispose()
        {
            // Some tests never create the folder, and Directory.Delete throws on a missing one.
            if (Directory.Exists(m_folder))
                Directory.Delete(m_folder, true);
        }

        [Fact]
        public void ExtractorListsShippedSamplesAndExtractsAllButExcludedFiles()
        {
            using (var extractor = new SampleExtractor())
            {
                var samples = extractor.GetSamples();
                // Assert.Equal compares sequences in order, so the samples must be listed in
                // exactly this order.
                Assert.Equal(new[] { "Optimize images", "Hello layout", "Draw page" }, samples.Select(s => s.Title));
                Assert.Null(samples[0].Group);
                Assert.Equal("Basics", samples[2].Group.Title);
                Assert.Equal("DrawPage", samples[2].MainClass);
                Assert.NotEmpty(samples[2].SourceCodeVb);

                extractor.ExtractSamples(m_folder);
            }

            Assert.False(File.Exists(Path.Combine(m_folder, "samples.xml")));
            Assert.True(File.Exists(Path.Combine(m_folder, "Sample Data", "sample.pdf")));
            Assert.True(File.Exists(Path.Combine(m_folder, "Basics", "DrawPage", "VB", "DrawPage.vb")));
        }

        [Fact]
        public void ShippedSamplesRunAndWriteTheirOutput()
        {
            using (var extractor = new SampleExtractor())
            {
                // Only the sample data is written; each sample's source is compiled from memory,
                // and its output files land in m_folder because that is the working directory
                // during the run.
                extractor.ExtractSampleData(m_folder);
                foreach (Sample sample in extractor.GetSamples())
                {
                    CompilerErrorCollection errors = new SampleRunner(m_folder).Run<CSharpCodeProvider>(sample.SourceCodeCSharp, sample.MainClass);
                    // errors[0] is read only when HasErrors is true, since an empty collection has
                    // no first item.
                    Assert.False(errors.HasErrors, sample.Title + ": " + (errors.HasErrors ? errors[0].ErrorText : ""));
                }
            }

            TestFiles.Qpdf("--check " + Path.Combine(m_folder, "OptimizeImages.pdf"));
            // With "-" pdftotext writes to standard output, which Tool reads as UTF-8 so the Greek
            // text compares intact.
            Assert.Contains("Καλημέρα", TestFiles.Tool("pdftotext", Path.Combine(m_folder, "HelloLayout.pdf") + " -"));
            using (var page = new System.Drawing.Bitmap(Path.Combine(m_folder, "DrawPage.png")))
                Assert.Equal(new System.Drawing.Size(240, 120), page.Size);
        }

        [Fact]
        public void RunnerRunsMainOfNamespacedClassInWorkingDirectory()
        {
            Directory.CreateDirectory(Path.Combine(m_folder, "Sample Data"));
            File.WriteAllText(Path.Combine(m_folder, "Sample Data", "in.txt"), "data");
            string before = Directory.GetCurrentDirectory();
            const string source =
                "namespace N { class Copy { static void Main() { System.IO.File.WriteAllText(\"out.txt\", " +
                "System.IO.File.ReadAllText(\"Sample Data/in.txt\")); } } }";

            // The class sits in namespace N but is named without it, and the relative paths in its
            // source resolve only if the working directory is m_folder.
            CompilerErrorCollection errors = new SampleRunner(m_folder).Run<CSharpCodeProvider>(source, "Copy");

            Assert.False(errors.HasErrors);
            Assert.Equal("data", File.ReadAllText(Path.Combine(m_folder, "out.txt")));
            Assert.Equal(before, Directory.GetCurrentDirectory());
        }

        [Fact]
        public void RunnerReturnsCompileErrorsWithoutRunning()
        {
            Directory.CreateDirectory(m_folder);
            // The call lacks its semicolon, so compiling fails.
            const string source = "class Broken { static void Main() { System.IO.File.WriteAllText(\"out.txt\", \"\") } }";

            CompilerErrorCollection errors = new SampleRunner(m_folder).Run<CSharpCodeProvider>(source, "Broken");

            Assert.True(errors.HasErrors);
            Assert.NotEmpty(errors[0].ErrorText);
            // No out.txt shows Main never ran after the failed compile.
            Assert.False(File.Exists(Path.Combine(m_folder, "out.txt")));
        }
    }

    /// <summary>
    /// Tests that run samples, which change the working folder of the process, run one at a
    /// time.
    /// </summary>
    [CollectionDefinition("Samples")]
    public class SamplesCollection
    {
    }
}
