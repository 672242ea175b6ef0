using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using BitMiracle.Quaralix.Pdf;
using Xunit;

namespace Quaralix.Tests
{
    /// <summary>
    /// Temporary files of the tests, qpdf, the tool that makes and checks their PDFs, the other
    /// command-line tools that read them, small PDFs written by hand, and the font loader and
    /// glyph mapper the tests give the library.
    /// </summary>
    internal static class TestFiles
    {
        /// <summary>
        /// ISO 8859-1: one character per byte, for PDF text written and read by hand.
        /// </summary>
        public static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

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
            string errors;
            int exitCode;
            try
            {
                exitCode = RunProgram("qpdf", args, out output, out errors);
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("These tests need qpdf on the PATH (Debian package qpdf).", e);
            }

            output += errors;
            return exitCode;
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

        /// <summary>
        /// Runs a program and returns its exit code, its standard output (read as UTF-8) and its
        /// error output.
        /// </summary>
        public static int RunProgram(string program, string args, out string output, out string errors)
        {
            var info = new ProcessStartInfo(program, args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
            };

            using (Process process = Process.Start(info))
            {
                output = process.StandardOutput.ReadToEnd();
                errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Runs a command-line tool (pdftoppm, pdftotext, pdfimages, pdffonts, …), which must
        /// succeed, and returns its standard output.
        /// </summary>
        public static string Tool(string program, string args)
        {
            string output;
            string errors;
            int exitCode = RunProgram(program, args, out output, out errors);
            Assert.True(exitCode == 0, program + " " + args + ": " + output + errors);
            return output;
        }

        /// <summary>
        /// The first page of the PDF rendered by pdftoppm at 72 dpi (a pixel a point), saved as a
        /// PNG beside it.
        /// </summary>
        public static Bitmap Render(string path)
        {
            string prefix = Path.ChangeExtension(path, null);
            Tool("pdftoppm", "-png -r 72 -singlefile " + path + " " + prefix);
            using (var file = new Bitmap(prefix + ".png"))
                return new Bitmap(file);
        }

        /// <summary>
        /// Fails unless each channel of the colour is within the tolerance of the expected one.
        /// </summary>
        public static void AssertColor(Color expected, Color actual, int tolerance)
        {
            Assert.True(Math.Abs(expected.R - actual.R) <= tolerance && Math.Abs(expected.G - actual.G) <= tolerance &&
                Math.Abs(expected.B - actual.B) <= tolerance, "expected " + expected + ", got " + actual);
        }

        /// <summary>
        /// The PDF rewritten by qpdf in its QDF form (uncompressed, one object after another, no
        /// object streams) beside it, as text.
        /// </summary>
        public static string QdfText(string path)
        {
            string qdf = path + ".qdf";
            Qpdf("--qdf --object-streams=disable " + path + " " + qdf);
            return Latin1.GetString(File.ReadAllBytes(qdf));
        }

        /// <summary>
        /// The number of dark pixels (brightness below one half) in the rectangle of the picture.
        /// </summary>
        public static int DarkPixels(Bitmap picture, int x, int y, int width, int height)
        {
            int count = 0;
            for (int j = y; j < y + height; j++)
            {
                for (int i = x; i < x + width; i++)
                {
                    if (picture.GetPixel(i, j).GetBrightness() < 0.5f)
                        count++;
                }
            }

            return count;
        }

        /// <summary>
        /// A stream object with the given dictionary entries and data.
        /// </summary>
        public static string Stream(string dictionary, byte[] data)
        {
            return "<< " + dictionary + " /Length " + data.Length + " >>\nstream\n" + Latin1.GetString(data) + "\nendstream";
        }

        /// <summary>
        /// A stream object with the given dictionary entries and data, one byte a character.
        /// </summary>
        public static string Stream(string dictionary, string data)
        {
            return Stream(dictionary, Latin1.GetBytes(data));
        }

        /// <summary>
        /// The image in the file format.
        /// </summary>
        public static byte[] Encode(Image image, ImageFormat format)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, format);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The JPEG with an APP1 segment holding the data (an Exif segment) right after its SOI
        /// marker.
        /// </summary>
        public static byte[] WithApp1(byte[] jpeg, byte[] segment)
        {
            var result = new MemoryStream();
            result.Write(jpeg, 0, 2);
            result.Write(new byte[] { 0xFF, 0xE1, (byte)((segment.Length + 2) >> 8), (byte)(segment.Length + 2) }, 0, 4);
            result.Write(segment, 0, segment.Length);
            result.Write(jpeg, 2, jpeg.Length - 2);
            return result.ToArray();
        }

        /// <summary>
        /// An Exif segment whose first directory (little-endian) holds the given tags, each a
        /// single SHORT value: tag, value, tag, value, …
        /// </summary>
        public static byte[] Exif(params ushort[] tagsAndValues)
        {
            var exif = new MemoryStream();
            var writer = new BinaryWriter(exif);
            writer.Write(Latin1.GetBytes("Exif\0\0II"));
            writer.Write((ushort)42);
            writer.Write(8);
            writer.Write((ushort)(tagsAndValues.Length / 2));
            for (int i = 0; i < tagsAndValues.Length; i += 2)
            {
                writer.Write(tagsAndValues[i]);
                writer.Write((ushort)3);
                writer.Write(1);
                writer.Write((int)tagsAndValues[i + 1]);
            }

            writer.Write(0);
            return exif.ToArray();
        }

        /// <summary>
        /// The data in the zlib format of FlateDecode, made without the library's own codec.
        /// </summary>
        public static byte[] Zlib(byte[] data)
        {
            var output = new MemoryStream();
            output.WriteByte(0x78);
            output.WriteByte(0x9C);
            using (var deflate = new DeflateStream(output, CompressionMode.Compress, true))
                deflate.Write(data, 0, data.Length);

            uint a = 1, b = 0;
            foreach (byte value in data)
            {
                a = (a + value) % 65521;
                b = (b + a) % 65521;
            }

            uint adler = (b << 16) | a;
            output.Write(new[] { (byte)(adler >> 24), (byte)(adler >> 16), (byte)(adler >> 8), (byte)adler }, 0, 4);
            return output.ToArray();
        }

        /// <summary>
        /// The three objects of an embedded TrueType font (dictionary, descriptor, FontFile2)
        /// numbered from <paramref name="first"/>.
        /// </summary>
        public static string[] TrueTypeFont(int first, string baseFont, byte[] program)
        {
            return new[]
            {
                "<< /Type /Font /Subtype /TrueType /BaseFont /" + baseFont + " /FirstChar 32 /LastChar 126 /Widths [" +
                    string.Join(" ", Enumerable.Repeat("556", 95)) + "] /Encoding /WinAnsiEncoding /FontDescriptor " + (first + 1) + " 0 R >>",
                "<< /Type /FontDescriptor /FontName /" + baseFont + " /Flags 32 /FontBBox [-200 -200 1000 900] /ItalicAngle 0 " +
                    "/Ascent 905 /Descent -212 /CapHeight 700 /StemV 80 /FontFile2 " + (first + 2) + " 0 R >>",
                Stream("/Length1 " + program.Length, program),
            };
        }

        /// <summary>
        /// Appends objects, a cross-reference table with one subsection per run of consecutive
        /// numbers, a trailer and startxref. Returns the offset of the table.
        /// </summary>
        public static long AppendSection(StringBuilder pdf, SortedDictionary<int, string> objects, string trailer)
        {
            var offsets = new SortedDictionary<int, long>();
            foreach (KeyValuePair<int, string> obj in objects)
            {
                offsets[obj.Key] = pdf.Length;
                pdf.AppendFormat(CultureInfo.InvariantCulture, "{0} 0 obj\n{1}\nendobj\n", obj.Key, obj.Value);
            }

            long xref = pdf.Length;
            pdf.Append("xref\n0 1\n0000000000 65535 f \n");
            var numbers = new List<int>(offsets.Keys);
            for (int i = 0; i < numbers.Count;)
            {
                int run = 1;
                while (i + run < numbers.Count && numbers[i + run] == numbers[i] + run)
                    run++;

                pdf.AppendFormat(CultureInfo.InvariantCulture, "{0} {1}\n", numbers[i], run);
                for (int j = i; j < i + run; j++)
                    pdf.AppendFormat(CultureInfo.InvariantCulture, "{0:D10} 00000 n \n", offsets[numbers[j]]);

                i += run;
            }

            pdf.AppendFormat(CultureInfo.InvariantCulture, "trailer\n{0}\nstartxref\n{1}\n%%EOF\n", trailer, xref);
            return xref;
        }

        /// <summary>
        /// A plain LZW encoder: codes start at 9 bits, 256 clears the table, 257 ends the data.
        /// The decoder adds each entry one code later than the encoder, hence "next - 1".
        /// </summary>
        public static byte[] LzwEncode(byte[] data, int earlyChange)
        {
            var table = new Dictionary<string, int>();
            var output = new List<byte>();
            int next = 258, bits = 0, bitCount = 0, width = 9;
            void put(int code)
            {
                bits = (bits << width) | code;
                for (bitCount += width; bitCount >= 8; bitCount -= 8)
                    output.Add((byte)(bits >> (bitCount - 8)));

                bits &= (1 << bitCount) - 1;
            }
            int widthFor(int count) => count >= 2048 ? 12 : count >= 1024 ? 11 : count >= 512 ? 10 : 9;
            int codeOf(string s) => s.Length == 1 ? s[0] : table[s];

            put(256);
            string w = "";
            foreach (byte b in data)
            {
                string wc = w + (char)b;
                if (wc.Length == 1 || table.ContainsKey(wc))
                {
                    w = wc;
                    continue;
                }

                put(codeOf(w));
                table[wc] = next++;
                w = ((char)b).ToString();
                width = widthFor(next - 1 + earlyChange);
            }

            put(codeOf(w));
            width = widthFor(next + earlyChange);
            put(257);
            if (bitCount > 0)
                output.Add((byte)(bits << (8 - bitCount)));

            return output.ToArray();
        }

        /// <summary>
        /// A one-page PDF with a correct xref table. Object 1 is the catalog, 2 the page tree
        /// (with a media box of the given size), 3 the page (with the given resources, content
        /// and extra page entries), 4 the content stream; the extra objects are numbered from 5.
        /// </summary>
        public static byte[] OnePagePdf(int width, int height, string resources, string content, string pageEntries, params string[] objects)
        {
            var bodies = new SortedDictionary<int, string>
            {
                { 1, "<< /Type /Catalog /Pages 2 0 R >>" },
                { 2, "<< /Type /Pages /Kids [3 0 R] /Count 1 /MediaBox [0 0 " + width + " " + height + "] >>" },
                { 3, "<< /Type /Page /Parent 2 0 R /Resources " + resources + " /Contents 4 0 R " + pageEntries + " >>" },
                { 4, Stream("", content) },
            };
            for (int i = 0; i < objects.Length; i++)
                bodies.Add(5 + i, objects[i]);

            var pdf = new StringBuilder("%PDF-1.7\n");
            AppendSection(pdf, bodies, "<< /Size " + (bodies.Count + 1) + " /Root 1 0 R >>");
            return Latin1.GetBytes(pdf.ToString());
        }

        /// <summary>
        /// A font loader that gives the data of one font file whatever is asked.
        /// </summary>
        public sealed class FileFontLoader : IFontLoader
        {
            private readonly string m_path;

            public FileFontLoader(string path)
            {
                m_path = path;
            }

            public byte[] Load(string familyName, bool bold, bool italic)
            {
                return File.ReadAllBytes(m_path);
            }
        }

        /// <summary>
        /// A missing-glyph mapper that puts one text in the place of every missing character
        /// and counts its calls.
        /// </summary>
        public sealed class FixedGlyphMapper : PdfMissingGlyphMapper
        {
            private readonly string m_replacement;

            public int Calls;

            public FixedGlyphMapper(string replacement)
            {
                m_replacement = replacement;
            }

            public override string Map(PdfFont font, string character)
            {
                Calls++;
                return m_replacement;
            }
        }
    }
}
