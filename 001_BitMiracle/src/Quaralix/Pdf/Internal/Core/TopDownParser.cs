using System.Collections.Generic;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Core
{
    /// <summary>
    /// Rebuilds the cross-reference data of a file whose cross-reference section is missing or
    /// damaged: the whole file is scanned from the top for "n g obj" headers and "trailer"
    /// keywords. An object found later in the file replaces an earlier one with the same number,
    /// as incremental updates are appended at the end.
    /// </summary>
    internal partial class TopDownParser
    {
        private static readonly LogWrapper Log = new LogWrapper("TopDownParser");

        private const int ChunkSize = 64 * 1024;

        private readonly PdfParserImpl m_parser;
        private readonly List<PdfDictionaryImpl> m_trailers = new List<PdfDictionaryImpl>();

        public TopDownParser(PdfParserImpl parser)
        {
            m_parser = parser;
        }

        /// <summary>
        /// The trailer dictionaries found, in file order.
        /// </summary>
        public List<PdfDictionaryImpl> Trailers => m_trailers;

        public XRefSection Parse(ICore core)
        {
            byte[] data = readAll(m_parser.Data);
            var section = new XRefSection();
            m_trailers.Clear();

            int position = 0;
            int objPosition = -2;
            int trailerPosition = -2;
            while (position < data.Length)
            {
                // Each keyword is searched again only once the scan has passed its last hit.
                if (objPosition != -1 && objPosition < position)
                    objPosition = Utils.IndexOf(data, StringBytes.Obj, position, false);

                if (trailerPosition != -1 && trailerPosition < position)
                    trailerPosition = Utils.IndexOf(data, StringBytes.Trailer, position, false);

                if (objPosition < 0 && trailerPosition < 0)
                    break;

                if (trailerPosition >= 0 && (objPosition < 0 || trailerPosition < objPosition))
                {
                    position = trailerPosition + StringBytes.Trailer.Length;
                    PdfDictionaryImpl trailer = ObjectBuilder.CreateTrailer(m_parser, trailerPosition);
                    if (trailer != null)
                        m_trailers.Add(trailer);

                    continue;
                }

                position = objPosition + StringBytes.Obj.Length;
                int number;
                int generation;
                long start = findObjectStart(data, objPosition, out number, out generation);
                if (start < 0)
                    continue;

                // Check the header with the parser too, which also rejects "endobj".
                int parsedNumber;
                int parsedGeneration;
                if (ObjectBuilder.ReadObjectHeader(m_parser, start, out parsedNumber, out parsedGeneration) &&
                    parsedNumber == number)
                {
                    section.SetEntry(number, new XRefEntry(start, generation, true));
                }
            }

            if (section.Count == 0 && core != null)
                core.OnError("No objects found while reconstructing the cross-reference table.");

            Log.Warn("Cross-reference data rebuilt by scanning: {0} objects, {1} trailers", section.Count, m_trailers.Count);
            return section;
        }

        /// <summary>
        /// Walks back from "obj" over "n g " and returns the offset of n, or -1 when the bytes
        /// before the keyword are not an object header.
        /// </summary>
        private static long findObjectStart(byte[] data, int objPosition, out int number, out int generation)
        {
            number = 0;
            generation = 0;

            int after = objPosition + StringBytes.Obj.Length;
            if (after < data.Length && PdfParserImpl.IsRegular(data[after]))
                return -1;

            int i = objPosition - 1;
            if (i < 0 || !PdfParserImpl.IsWhitespace(data[i]))
                return -1;

            while (i >= 0 && PdfParserImpl.IsWhitespace(data[i]))
                i--;

            int genEnd = i;
            while (i >= 0 && StringUtils.IsDigit(data[i]))
                i--;

            if (i == genEnd || i < 0 || !PdfParserImpl.IsWhitespace(data[i]))
                return -1;

            generation = parseInt(data, i + 1, genEnd);
            while (i >= 0 && PdfParserImpl.IsWhitespace(data[i]))
                i--;

            int numberEnd = i;
            while (i >= 0 && StringUtils.IsDigit(data[i]))
                i--;

            if (i == numberEnd)
                return -1;

            // The number must begin a token.
            if (i >= 0 && PdfParserImpl.IsRegular(data[i]))
                return -1;

            number = parseInt(data, i + 1, numberEnd);
            return i + 1;
        }

        private static int parseInt(byte[] data, int first, int last)
        {
            long value = 0;
            for (int i = first; i <= last && value <= int.MaxValue; i++)
                value = value * 10 + (data[i] - '0');

            return value > int.MaxValue ? -1 : (int)value;
        }

        private static byte[] readAll(Stream stream)
        {
            byte[] data = new byte[stream.Length];
            stream.Position = 0;
            int total = 0;
            while (total < data.Length)
            {
                int read = stream.Read(data, total, System.Math.Min(ChunkSize, data.Length - total));
                if (read <= 0)
                    break;

                total += read;
            }

            return data;
        }
    }
}
