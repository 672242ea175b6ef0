/*
 * Reads a PNG iTXt chunk and, when its keyword marks embedded XMP, turns the uncompressed text
 * into XMP schemas. ReadInternationalChunk consumes exactly chunkLength bytes through
 * extractXmpText, which walks the null-terminated header fields with skipToNull and returns the
 * trailing payload or null. That payload then goes to XmpReader and XmpParser.
 */
using System;
using System.Collections.Generic;

using BitMiracle.Quaralix.Pdf.Internal.Xmp;
using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.Pdf.Internal.Images.Png
{
    internal static class PngTextChunkReader
    {
        private static readonly LogWrapper Log = new LogWrapper("PngTextChunkReader");

        /// <summary>
        /// Returns null when the chunk is not uncompressed XMP. An UnsupportedMetadataException is
        /// logged and reported through onError rather than thrown.
        /// </summary>
        public static List<XmpSchemaImpl> ReadInternationalChunk(BinaryStream data, int chunkLength, Action<string> onError)
        {
            byte[] xmlBytes = extractXmpText(data, chunkLength);
            if (xmlBytes == null)
                return null;

            XmpReader reader = new XmpReader();
            reader.ReadMetadata(xmlBytes);

            try
            {
                return XmpParser.ProcessMetadataElements(reader.Elements);
            }
            catch (UnsupportedMetadataException e)
            {
                string message = "Failed to read international chunk";

                Log.Error(message, e);
                onError(message);

                return null;
            }
        }

        private static byte[] extractXmpText(BinaryStream data, int chunkLength)
        {
            byte[] buffer = new byte[chunkLength];
            // The chunk is read into the buffer before any check, so a rejected chunk is still
            // read from the stream.
            data.Read(buffer, 0, buffer.Length);

            int pos = skipToNull(buffer, 0);
            if (pos == buffer.Length)
                return null;

            string keyword = StringUtils.Latin1Encoding.GetString(buffer, 0, pos);

            if (keyword != "XML:com.adobe.xmp")
                return null;

            // There must be room for the keyword's null plus the two flag bytes. For example, if
            // the keyword ends at 17 in a 20-byte buffer, 19 < 20 passes and indices 18 and 19 are
            // read.
            if (pos + 2 >= buffer.Length)
                return null;

            pos++;
            byte compressed = buffer[pos++];
            byte method = buffer[pos++];

            // Uncompressed data? We only support method = 0
            if (compressed != 0 || method != 0)
            {
                Log.Warn("Unsupported compression (compression = {0}, compression method = {1}",
                    compressed, method);
                return null;
            }

            // Skip language tag
            pos = Math.Min(skipToNull(buffer, pos) + 1, buffer.Length);

            // Skip translated keyword
            pos = Math.Min(skipToNull(buffer, pos) + 1, buffer.Length);

            // Extra null bytes before the text are skipped. If only nulls remain, length is zero
            // and null is returned.
            while (pos < buffer.Length && buffer[pos] == 0)
                pos++;

            int length = buffer.Length - pos;
            if (length == 0)
                return null;

            byte[] payload = new byte[length];
            Buffer.BlockCopy(buffer, pos, payload, 0, payload.Length);
            return payload;
        }

        /// <summary>
        /// Returns the index of the first zero byte at or after start, or buffer.Length when there
        /// is none.
        /// </summary>
        private static int skipToNull(byte[] buffer, int start)
        {
            int i = start;
            while (i < buffer.Length && buffer[i] != 0)
                i++;

            return i;
        }
    }
}
