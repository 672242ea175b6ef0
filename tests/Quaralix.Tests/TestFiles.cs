using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Quaralix.Tests
{
    /// <summary>
    /// Temporary files of the tests and qpdf, the tool that makes and checks their PDFs.
    /// </summary>
    internal static class TestFiles
    {
        /// <summary>
        /// A path in a folder of the given test class, one set of folders per test run, since
        /// test runs may overlap.
        /// </summary>
        public static string TempPath(string folder, string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "quaralix-tests-" + Process.GetCurrentProcess().Id, folder);
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        /// <summary>
        /// Runs qpdf and returns its exit code (0 ok, 2 errors, 3 warnings) and output.
        /// </summary>
        public static int RunQpdf(string args, out string output)
        {
            var info = new ProcessStartInfo("qpdf", args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };

            Process process;
            try
            {
                process = Process.Start(info);
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("These tests need qpdf on the PATH (Debian package qpdf).", e);
            }

            output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            return process.ExitCode;
        }

        /// <summary>
        /// Runs qpdf, which must succeed; exit code 3 means success with warnings (for example a
        /// rebuilt xref table of a hand-written source).
        /// </summary>
        public static string Qpdf(string args)
        {
            string output;
            int exitCode = RunQpdf(args, out output);
            Assert.True(exitCode == 0 || exitCode == 3, "qpdf " + args + ": " + output);
            return output;
        }
    }
}
