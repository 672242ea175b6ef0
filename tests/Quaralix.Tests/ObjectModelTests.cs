/*
 * Checks the low-level object model apart from any document. Strings, dictionaries and arrays are
 * written through SaveContext into a MemoryStream and read back with PdfParserImpl, so each value
 * is compared both as written text and as parsed bytes. The write and parse helpers form that
 * round trip. fontLike and widths build fresh but equal dictionaries and arrays for the equality
 * and writing tests. The last two tests trace small numbers through the value types PdfMatrix,
 * PdfBox and PdfRectangle.
 */
using System;
using System.IO;
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Internal.Core;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using Xunit;

namespace Quaralix.Tests
{
    public class ObjectModelTests
    {
        /// <summary>
        /// Decodes the written bytes as Latin-1, which maps each byte to exactly one char, so byte
        /// values such as 0xE9 or 0 can be compared in string asserts.
        /// </summary>
        private static string write(PdfObjectImpl obj, bool withFormatting)
        {
            var stream = new MemoryStream();
            obj.Write(SaveContext.Create(stream, withFormatting));
            return TestFiles.Latin1.GetString(stream.ToArray());
        }

        private static PdfObjectImpl parse(string text)
        {
            var data = new MemoryStream(TestFiles.Latin1.GetBytes(text));
            // Parser warnings are dropped, and only the first object in the text is read.
            return new PdfParserImpl(data, message => { }).GetNextObject();
        }

        [Fact]
        public void LiteralAndHexStringsRoundTripThroughWriterAndParser()
        {
            byte[] bytes = { (byte)'a', (byte)'(', (byte)')', (byte)'\\', 13, 10, 9, 0xE9, 0 };
            string literal = write(new PdfStringImpl(bytes), false);

            // Parentheses and the backslash get a backslash, and CR, LF and tab become \r, \n and
            // \t. The bytes 0xE9 and 0 are written as they are.
            Assert.Equal("(a\\(\\)\\\\\\r\\n\\t\u00E9\0)", literal);
            Assert.Equal(bytes, ((PdfStringImpl)parse(literal)).GetBytes());

            string hex = write(PdfStringImpl.CreateHexString(new byte[] { 0x00, 0xAB, 0x7F }), false);
            // Each byte is written as two upper-case hex digits.
            Assert.Equal("<00AB7F>", hex);
            Assert.Equal(new byte[] { 0x00, 0xAB, 0x7F }, ((PdfStringImpl)parse(hex)).GetBytes());

            // Octal escapes, an escaped line break, unescaped line ends (read as LF) and an odd
            // hex digit (padded with 0).
            Assert.Equal(new byte[] { 65, 5, 66 }, ((PdfStringImpl)parse("(\\101\\5\\\r\nB)")).GetBytes());
            // CRLF and a lone CR inside a literal string each become one LF byte, so a, CRLF, b,
            // CR, c yields 97, 10, 98, 10, 99.
            Assert.Equal(new byte[] { 97, 10, 98, 10, 99 }, ((PdfStringImpl)parse("(a\r\nb\rc)")).GetBytes());
            // Whitespace between hex digits is skipped, and the lone last digit B is read as B0.
            Assert.Equal(new byte[] { 0xA1, 0xB0 }, ((PdfStringImpl)parse("<A1 B>")).GetBytes());
        }

        [Fact]
        public void TextStringsUsePdfDocEncodingOrUtf16WithByteOrderMark()
        {
            // 0x80 and 0xA0 differ from Latin-1 in PDFDocEncoding.
            Assert.Equal("\u2022A\u20AC", new PdfStringImpl(new byte[] { 0x80, 0x41, 0xA0 }).Value);
            // A leading FE FF selects UTF-16BE, so 0048 gives H and 0416 gives the second
            // character.
            Assert.Equal("H\u0416", new PdfStringImpl(new byte[] { 0xFE, 0xFF, 0x00, 0x48, 0x04, 0x16 }).Value);

            // Text that PDFDocEncoding can hold is written one byte per character, with the euro
            // sign as A0.
            Assert.Equal(new byte[] { 0xA0, 0x41 }, new PdfStringImpl("\u20ACA").GetBytes());
            // A character outside PDFDocEncoding turns the whole string into FE FF followed by
            // UTF-16BE.
            Assert.Equal(new byte[] { 0xFE, 0xFF, 0x04, 0x16 }, new PdfStringImpl("\u0416").GetBytes());
        }

        [Fact]
        public void DictionariesWithEqualEntriesInAnyOrderAreEqualAndHashAlike()
        {
            PdfDictionaryImpl first = fontLike(3, "Helvetica");
            var second = new PdfDictionaryImpl();
            second.Add("Widths", widths());
            second.Add("FontDescriptor", new PdfIndirectReferenceImpl(3, 0));
            second.AddName("BaseFont", "Helvetica");
            second.AddName("Type", "Font");

            // The entry order here differs from fontLike's, yet the dictionaries are equal and
            // hash alike, so entries are matched by key, not by position.
            Assert.True(first.IsEqualTo(second));
            // Two separately built arrays compare equal by their contents.
            Assert.True(widths().IsEqualTo(widths()));
            Assert.Equal(first.CalculateHashCode(null), second.CalculateHashCode(null));

            // A reference to another object, or another value, makes them differ.
            Assert.False(first.IsEqualTo(fontLike(4, "Helvetica")));
            Assert.False(first.IsEqualTo(fontLike(3, "Courier")));
            // After this removal the other entries still match, but the entry counts differ.
            second.RemoveItem("Widths");
            Assert.False(first.IsEqualTo(second));
        }

        [Fact]
        public void DictionaryIsWrittenCompactlyOrOneEntryPerLine()
        {
            // The # in the name must be escaped when written, as #23, its hex code.
            PdfDictionaryImpl dict = fontLike(3, "A#B");
            dict.AddNumber("Count", 3);

            // The compact form drops the space after a key whose value starts with / or [, but
            // keeps it before numbers and references.
            Assert.Equal(
                "<</Type/Font/BaseFont/A#23B/FontDescriptor 3 0 R/Widths[ 250 500 ]/Count 3>>",
                write(dict, false));
            // The formatted form puts each entry on its own line, with a space between key and
            // value.
            Assert.Equal(
                "<<\n/Type /Font\n/BaseFont /A#23B\n/FontDescriptor 3 0 R\n/Widths [ 250 500 ]\n/Count 3\n>>",
                write(dict, true));

            var parsed = (PdfDictionaryImpl)parse(write(dict, false));
            // Reading the compact text back gives an equal dictionary, escaped name included.
            Assert.True(parsed.IsEqualTo(dict));
        }

        [Fact]
        public void MatrixMultipliesInvertsAndTransforms()
        {
            var scale = new PdfMatrix(2, 0, 0, 3, 0, 0);
            var translate = new PdfMatrix(1, 0, 0, 1, 10, 20);

            // Scaling applied first, then the translation.
            PdfMatrix m = scale * translate;
            // (1,1) is scaled to (2,3) and then moved to (12,23).
            PdfPoint p = m.Transform(1, 1);
            Assert.Equal(12, p.X);
            Assert.Equal(23, p.Y);

            // Invert changes m itself. The inverse maps (12,23) back to (1,1) within 12 decimal
            // places.
            m.Invert();
            p = m.Transform(p);
            Assert.Equal(1, p.X, 12);
            Assert.Equal(1, p.Y, 12);

            // The default value is the identity.
            Assert.True(default(PdfMatrix).IsIdentity);
            Assert.Equal(translate, default(PdfMatrix) * translate);

            // The determinant is 1·4 − 2·2 = 0, so there is no inverse and Invert throws.
            var singular = new PdfMatrix(1, 2, 2, 4, 0, 0);
            Assert.Throws<InvalidOperationException>(() => singular.Invert());
        }

        [Fact]
        public void BoxMapsToTopDownPageRectangleAndRectanglesIntersect()
        {
            // Corners given in any order; the page is 792 high, so the top 700 is 92 from its top.
            PdfRectangle rect = new PdfBox(110, 600, 10, 700).ToRectangle(792);
            // The corners sort to x 10..110 and y 600..700. The top 700 sits 792 − 700 = 92 from
            // the page top, giving a 100 x 100 rectangle.
            Assert.Equal(new PdfRectangle(10, 92, 100, 100), rect);

            // x overlaps from max(10,60) = 60 to min(110,260) = 110, a width of 50. y overlaps
            // from max(92,0) = 92 to min(192,112) = 112, a height of 20.
            Assert.Equal(new PdfRectangle(60, 92, 50, 20), PdfRectangle.Intersect(rect, new PdfRectangle(60, 0, 200, 112)));
            // 200..210 lies right of 10..110, so the intersection is empty.
            Assert.True(PdfRectangle.Intersect(rect, new PdfRectangle(200, 0, 10, 10)).IsEmpty);
        }

        /// <summary>
        /// The order of these Add calls sets the written entry order checked in the writing test.
        /// descriptorId becomes the object number of the /FontDescriptor reference.
        /// </summary>
        private static PdfDictionaryImpl fontLike(int descriptorId, string baseFont)
        {
            var dict = new PdfDictionaryImpl();
            dict.AddName("Type", "Font");
            dict.AddName("BaseFont", baseFont);
            dict.Add("FontDescriptor", new PdfIndirectReferenceImpl(descriptorId, 0));
            dict.Add("Widths", widths());
            return dict;
        }

        /// <summary>
        /// Each call returns a new array, so equality is checked between distinct instances.
        /// </summary>
        private static PdfArrayImpl widths()
        {
            var array = new PdfArrayImpl();
            array.AddNumber(250);
            array.AddNumber(500);
            return array;
        }
    }
}
