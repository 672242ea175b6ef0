/*
 * Keeps prebuilt Latin-1 byte sequences for PDF syntax tokens, so the code that writes and reads
 * files can use them without encoding strings each time. Latin-1 maps each of these characters to
 * exactly one byte; for example, the newline-wrapped endobj token is 1 + 6 + 1 = 8 bytes. A helper
 * compares a parsed token that was not recognized as a typed object against one of these
 * sequences.
 */
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    internal static class StringBytes
    {
        public static readonly byte[] LeftSquareBracketAndSpace = StringUtils.Latin1Encoding.GetBytes("[ ");
        public static readonly byte[] Obj = StringUtils.Latin1Encoding.GetBytes("obj");
        public static readonly byte[] SpaceObj = StringUtils.Latin1Encoding.GetBytes(" obj");
        public static readonly byte[] SpaceObjNewLine = StringUtils.Latin1Encoding.GetBytes(" obj\n");
        public static readonly byte[] EndObj = StringUtils.Latin1Encoding.GetBytes("endobj");
        public static readonly byte[] EndObjWithNewLines = StringUtils.Latin1Encoding.GetBytes("\nendobj\n");
        public static readonly byte[] LeftAngleBrackets = StringUtils.Latin1Encoding.GetBytes("<<");
        public static readonly byte[] RightAngleBrackets = StringUtils.Latin1Encoding.GetBytes(">>");
        public static readonly byte[] Stream = StringUtils.Latin1Encoding.GetBytes("stream");
        public static readonly byte[] StreamWithNewLines = StringUtils.Latin1Encoding.GetBytes("\nstream\n");
        public static readonly byte[] EndStream = StringUtils.Latin1Encoding.GetBytes("endstream");
        public static readonly byte[] EndStreamWithNewLines = StringUtils.Latin1Encoding.GetBytes("\nendstream");
        public static readonly byte[] True = StringUtils.Latin1Encoding.GetBytes("true");
        public static readonly byte[] False = StringUtils.Latin1Encoding.GetBytes("false");
        public static readonly byte[] Null = StringUtils.Latin1Encoding.GetBytes("null");
        public static readonly byte[] PdfVersion = StringUtils.Latin1Encoding.GetBytes("%PDF-");
        public static readonly byte[] Xref = StringUtils.Latin1Encoding.GetBytes("xref");
        public static readonly byte[] StartXref = StringUtils.Latin1Encoding.GetBytes("startxref");
        public static readonly byte[] Trailer = StringUtils.Latin1Encoding.GetBytes("trailer");
        public static readonly byte[] Space = StringUtils.Latin1Encoding.GetBytes(" ");
        public static readonly byte[] Linearized = StringUtils.Latin1Encoding.GetBytes("Linearized");
        public static readonly byte[] LeftAngleBracketsAndSpace = StringUtils.Latin1Encoding.GetBytes("<< ");

        /// <summary>
        /// Single-byte constants for characters that are tested one byte at a time; in PDF syntax a
        /// forward slash begins a name.
        /// </summary>
        public const byte Dot = (byte)'.';
        public const byte ForwardSlash = (byte)'/';

        /// <summary>
        /// Returns false for null or for any object not flagged as unknown. Otherwise it casts the
        /// object to the unknown-token type and leaves the byte comparison to that type's
        /// IsEqualTo.
        /// </summary>
        public static bool ByteEquals(PdfObjectImpl obj, byte[] bytes)
        {
            if (obj == null || !obj.IsUnknown)
                return false;

            Objects.PdfUnknownImpl unknown = (Objects.PdfUnknownImpl)obj;
            return unknown.IsEqualTo(bytes);
        }
    }
}
