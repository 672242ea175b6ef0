using System.IO;
using BitMiracle.Quaralix.Pdf.Internal.Codecs;
using Xunit;

namespace Quaralix.Tests
{
    public class CodecTests
    {
        private static byte[] decodeRunLength(params byte[] encoded)
        {
            var dest = new MemoryStream();
            RunLengthCodec.Decode(new MemoryStream(encoded), dest);
            return dest.ToArray();
        }

        [Fact]
        public void RunLengthDecodesLiteralAndRepeatRunsUntilEndCode()
        {
            // 2 = copy 3 bytes, 254 = repeat the next byte 3 times, 128 = end; the tail is ignored.
            Assert.Equal(new byte[] { 1, 2, 3, 9, 9, 9 }, decodeRunLength(2, 1, 2, 3, 254, 9, 128, 7));
        }

        [Fact]
        public void RunLengthKeepsWhatWasDecodedFromTruncatedInput()
        {
            Assert.Equal(new byte[] { 5, 6 }, decodeRunLength(3, 5, 6));
            Assert.Equal(new byte[] { 4, 4 }, decodeRunLength(255, 4));
        }
    }
}
