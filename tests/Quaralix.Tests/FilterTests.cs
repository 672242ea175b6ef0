/*
 * These tests run each stream filter codec on byte arrays and compare its output with known
 * results. The codecs covered are Flate (zlib framing, and tolerance of a missing checksum or cut
 * input), LZW under both EarlyChange settings, ASCIIHex, ASCII85, RunLength and the TIFF
 * predictor. Another test checks StreamDecoder, which applies a filter chain with its decode
 * parameters in order. The chain stops at an image filter, which it leaves with its parameters for
 * later use. Each codec reads a source stream and writes a destination stream; run adapts the
 * codecs to arrays.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Internal;
using BitMiracle.Quaralix.Pdf.Internal.Codecs;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using Xunit;

namespace Quaralix.Tests
{
    public class FilterTests
    {
        /// <summary>
        /// This matches the static Encode and Decode methods, so they can be passed as method
        /// groups.
        /// </summary>
        private delegate void Codec(Stream src, Stream dest);

        private static byte[] run(Codec codec, byte[] data)
        {
            // The output is collected in memory and returned whole.
            var dest = new MemoryStream();
            codec(new MemoryStream(data), dest);
            return dest.ToArray();
        }

        private static byte[] sampleData()
        {
            // The 3000 bytes are computed as (i * 7 + i / 32) truncated to a byte; for example, i
            // = 40 gives 280 + 1 = 281, stored as 25.
            return Enumerable.Range(0, 3000).Select(i => (byte)(i * 7 + (i >> 5))).ToArray();
        }

        [Fact]
        public void FlateRoundTripUsesZlibHeaderAndAdler32Trailer()
        {
            byte[] data = Encoding.ASCII.GetBytes("Wikipedia");
            byte[] encoded = run(FlateCodec.Encode, data);

            // 0x78 is the zlib CMF byte for deflate with a 32 KB window, and the header taken as
            // CMF * 256 + FLG must be divisible by 31.
            Assert.Equal(0x78, encoded[0]);
            Assert.Equal(0, ((encoded[0] << 8) | encoded[1]) % 31);
            // Adler-32 of "Wikipedia", big-endian.
            Assert.Equal(new byte[] { 0x11, 0xE6, 0x03, 0x98 }, encoded.Skip(encoded.Length - 4).ToArray());
            Assert.Equal(data, run(FlateCodec.Decode, encoded));
        }

        [Fact]
        public void FlateKeepsDataWithoutChecksumAndFromTruncatedInput()
        {
            byte[] data = sampleData();
            byte[] encoded = run(FlateCodec.Encode, data);

            // Without the four Adler-32 bytes every byte is still recovered, so the decoder does
            // not require the checksum.
            Assert.Equal(data, run(FlateCodec.Decode, encoded.Take(encoded.Length - 4).ToArray()));

            // Cut input yields a correct prefix of the data instead of an error.
            byte[] partial = run(FlateCodec.Decode, encoded.Take(encoded.Length / 2).ToArray());
            Assert.NotEmpty(partial);
            Assert.Equal(data.Take(partial.Length).ToArray(), partial);
        }

        [Fact]
        public void LzwDecodesSpecExampleAndHonoursEarlyChange()
        {
            // The example of PDF32000:2008 s7.4.4.2.
            var dest = new MemoryStream();
            // The last argument is EarlyChange; the example is decoded with 1.
            LzwCodec.Decode(new MemoryStream(new byte[] { 0x80, 0x0B, 0x60, 0x50, 0x22, 0x0C, 0x0C, 0x85, 0x01 }), dest, 1);
            Assert.Equal(new byte[] { 45, 45, 45, 45, 45, 65, 45, 45, 45, 66 }, dest.ToArray());

            // Long enough for 10- and 11-bit codes, where the two settings switch at different
            // codes.
            byte[] data = sampleData();
            for (int earlyChange = 0; earlyChange < 2; earlyChange++)
            {
                // TestFiles.LzwEncode writes codes under the given EarlyChange setting.
                byte[] encoded = TestFiles.LzwEncode(data, earlyChange);
                foreach (int decodeWith in new[] { 0, 1 })
                {
                    dest = new MemoryStream();
                    LzwCodec.Decode(new MemoryStream(encoded), dest, decodeWith);
                    // Decoding must succeed exactly when the two settings agree, so a mismatch
                    // corrupts the output instead of passing by chance.
                    Assert.Equal(decodeWith == earlyChange, data.SequenceEqual(dest.ToArray()));
                }
            }
        }

        [Fact]
        public void AsciiFiltersSkipWhiteSpaceAndStopAtEndMarker()
        {
            // An odd last digit counts as followed by 0.
            Assert.Equal(new byte[] { 0x61, 0x62, 0x60 }, run(AsciiHexCodec.Decode, Encoding.ASCII.GetBytes("61 6\n2 6>77")));

            // 'z' is four zero bytes; a final group of 2 characters gives one byte.
            byte[] decoded = run(Ascii85Codec.Decode, Encoding.ASCII.GetBytes("87cURD]i,\"Ebo80\nz!!~>87cUR"));
            // The five trailing zeros are four from z and one from the final two-character group.
            // The newline is skipped, and the characters after ~> are ignored.
            Assert.Equal(Encoding.ASCII.GetBytes("Hello World!").Concat(new byte[5]), decoded);
        }

        [Fact]
        public void StreamDecoderRunsTheChainWithPredictorAndLeavesImageFilter()
        {
            // Two rows of 3 bytes with the PNG Up predictor, then Flate, then ASCIIHex.
            byte[] predicted = { 2, 1, 2, 3, 2, 1, 1, 1 };
            // Each PNG row starts with a filter type byte, 2 for Up. The first row adds 1 2 3 to
            // an all-zero row above it, and the second adds 1 1 1 to 1 2 3, giving 2 3 4.
            byte[] flate = run(FlateCodec.Encode, predicted);
            // ASCIIHex is the outermost filter, so its digits end with the > marker.
            byte[] hex = Encoding.ASCII.GetBytes(string.Concat(flate.Select(b => b.ToString("X2"))) + ">");

            var predictor = new PdfDictionaryImpl();
            // Predictor 12 is PNG Up; Columns 3 gives rows of 3 bytes, and the other predictor
            // parameters are left out.
            predictor.AddNumber("Predictor", 12);
            predictor.AddNumber("Columns", 3);
            var dct = new PdfDictionaryImpl();
            dct.AddNumber("ColorTransform", 0);

            using (var document = new PdfDocumentImpl(PdfConfigurationOptions.Create()))
            {
                var decoder = new StreamDecoder(document, new MemoryStream(hex));
                // AHx is the short name of ASCIIHexDecode, so abbreviated filter names must be
                // recognised.
                decoder.Filters = new List<PdfNameImpl>
                {
                    PdfNameImpl.CreateFromName("AHx"),
                    PdfNameImpl.CreateFromName("FlateDecode"),
                    PdfNameImpl.CreateFromName("DCTDecode"),
                };
                // DecodeParams line up with Filters by index, with null standing for the filter
                // that has no parameters.
                decoder.DecodeParams = new List<PdfObjectImpl> { new PdfNullImpl(), predictor, dct };
                // Decoding stops before DCTDecode, which stays on the list with its own parameters
                // while the other entries are removed.
                decoder.Decode();

                var decoded = new MemoryStream();
                decoder.Stream.CopyTo(decoded);
                Assert.Equal(new byte[] { 1, 2, 3, 2, 3, 4 }, decoded.ToArray());
                Assert.Equal("DCTDecode", Assert.Single(decoder.Filters).Value);
                Assert.Same(dct, Assert.Single(decoder.DecodeParams));
            }
        }

        [Fact]
        public void RunLengthDecodesLiteralAndRepeatRunsAndKeepsWhatTruncatedInputGives()
        {
            // 2 = copy 3 bytes, 254 = repeat the next byte 3 times, 128 = end; the tail is ignored.
            Assert.Equal(new byte[] { 1, 2, 3, 9, 9, 9 }, run(RunLengthCodec.Decode, new byte[] { 2, 1, 2, 3, 254, 9, 128, 7 }));
            // 3 asks for 4 literal bytes, but only 2 follow, and those 2 are kept.
            Assert.Equal(new byte[] { 5, 6 }, run(RunLengthCodec.Decode, new byte[] { 3, 5, 6 }));
            // 255 repeats the next byte 257 - 255 = 2 times, and input that ends without the 128
            // marker is accepted.
            Assert.Equal(new byte[] { 4, 4 }, run(RunLengthCodec.Decode, new byte[] { 255, 4 }));
        }

        [Theory]
        [InlineData(8, new byte[] { 10, 5, 3, 250, 1, 2 }, new byte[] { 10, 15, 18, 250, 251, 253 })]
        [InlineData(16, new byte[] { 1, 0, 0, 1, 0, 2, 0, 255, 255, 255, 0, 1 }, new byte[] { 1, 0, 1, 1, 1, 3, 0, 255, 0, 254, 0, 255 })]
        public void TiffPredictorAddsEachSampleToTheOneBeforeItInItsRow(int bitsPerComponent, byte[] predicted, byte[] expected)
        {
            // Two rows of 3 one-component samples; 16-bit samples are big-endian before and after.
            var decoded = new MemoryStream();
            // In the 16-bit case the second row is 0x00FF, 0xFFFF, 0x0001. The running sums are
            // 0x00FF, then 0x00FF + 0xFFFF wrapped to 0x00FE, then 0x00FF, so addition wraps
            // modulo 65536 and restarts with each row.
            new TiffPredictorDecoder(1, bitsPerComponent, 3).Decode(new MemoryStream(predicted), decoded);
            Assert.Equal(expected, decoded.ToArray());
        }
    }
}
