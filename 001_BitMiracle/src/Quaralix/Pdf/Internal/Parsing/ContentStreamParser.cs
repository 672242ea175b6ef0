using System;
using System.Collections.Generic;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Core;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Pdf.Internal.Operators;
using BitMiracle.Quaralix.Pdf.Internal.PageOperations;

namespace BitMiracle.Quaralix.Pdf.Internal.Parsing
{
    /// <summary>
    /// Reads a decoded content stream into page operations: operands are collected until an
    /// operator keyword, which closes the operation. BI … ID … EI becomes one
    /// InlineImageOperation. Comments are dropped unless keepComments is set.
    /// </summary>
    internal sealed partial class ContentStreamParser
    {
        private static readonly LogWrapper Log = new LogWrapper("ContentStreamParser");

        private readonly PdfParserImpl m_parser;
        private readonly long m_length;
        private readonly Action<string> m_onError;

        public ContentStreamParser(Stream data, bool keepComments, Action<string> onError)
        {
            m_length = data.Length;
            m_onError = onError ?? (message => { });
            m_parser = new PdfParserImpl(data, 0, m_length, m_onError);
            m_parser.FromPageOperation = true;
            m_parser.IgnoreComments = !keepComments;
        }

        public static List<PageOperation> Parse(Stream data, bool keepComments, Action<string> onError)
        {
            ContentStreamParser parser = new ContentStreamParser(data, keepComments, onError);
            return parser.ReadAll();
        }

        /// <summary>
        /// Reads a page's Contents: one stream, or an array of streams read as one (a stream may
        /// end in the middle of an operation that the next one completes). Missing or damaged
        /// parts are left out.
        /// </summary>
        public static List<PageOperation> ReadContents(ICore provider, PdfObjectImpl contents)
        {
            MemoryStream data = new MemoryStream();
            PdfArrayImpl array = provider.GetArray(contents);
            if (array != null)
            {
                for (int i = 0; i < array.Count; i++)
                    appendStream(provider, array[i], data);
            }
            else if (contents != null)
            {
                appendStream(provider, contents, data);
            }

            data.Position = 0;
            return Parse(data, false, provider.OnError);
        }

        private static void appendStream(ICore provider, PdfObjectImpl obj, MemoryStream data)
        {
            PdfStreamImpl stream = provider.GetStream(obj);
            if (stream == null)
                return;

            Stream decoded = stream.GetDecodedStream(provider);
            decoded.Position = 0;
            decoded.CopyTo(data);

            // Streams of an array are separated as if by whitespace.
            data.WriteByte(PdfParserImpl.LineFeed);
        }

        public List<PageOperation> ReadAll()
        {
            List<PageOperation> result = new List<PageOperation>();
            List<PdfObjectImpl> operands = new List<PdfObjectImpl>();
            while (true)
            {
                PdfObjectImpl obj = m_parser.GetNextObject();
                if (obj == null)
                {
                    if (m_parser.Position >= m_length)
                        break;

                    // A byte no token starts with (a stray ')', ']', '>', '{' or '}'): skip it.
                    Log.Warn("Unexpected byte in content stream at " + m_parser.Position);
                    m_parser.Skip(1);
                    continue;
                }

                if (obj.IsComment)
                {
                    result.Add(new PageOperation(OperatorNames.Comment, obj));
                    continue;
                }

                if (!obj.IsUnknown || ReferenceEquals(obj, PdfUnknownImpl.R))
                {
                    operands.Add(obj);
                    continue;
                }

                string op = obj.ToString();
                if (op == OperatorNames.BeginInlineImage)
                {
                    InlineImageOperation image = readInlineImage();
                    if (image != null)
                        result.Add(image);

                    operands.Clear();
                    continue;
                }

                result.Add(new PageOperation(op, operands.ToArray()));
                operands.Clear();
            }

            if (operands.Count != 0)
                Log.Warn("Content stream ends with operands without an operator");

            return result;
        }

        /// <summary>
        /// Reads from after BI to after EI. Returns null, with an error reported, when there is no
        /// ID or no EI; the parser then stands at the end of the data.
        /// </summary>
        private InlineImageOperation readInlineImage()
        {
            PdfDictionaryImpl dictionary = new PdfDictionaryImpl();
            PdfNameImpl key = null;
            while (true)
            {
                PdfObjectImpl obj = m_parser.GetNextObject();
                if (obj == null)
                {
                    m_onError("Inline image without ID");
                    m_parser.Position = m_length;
                    return null;
                }

                if (obj.IsUnknown && obj.ToString() == OperatorNames.InlineImageData)
                    break;

                if (key == null)
                {
                    key = obj as PdfNameImpl;
                    continue;
                }

                dictionary.Add(key.Value, obj);
                key = null;
            }

            m_parser.SkipWhitespaceBeforeInlineImage();
            long start = m_parser.Position;

            long end = -1;
            int knownLength = getUnfilteredLength(dictionary);
            if (knownLength >= 0 && start + knownLength <= m_length && isEndAt(skipWhitespace(start + knownLength)))
                end = start + knownLength;

            long eiPosition;
            if (end >= 0)
            {
                eiPosition = skipWhitespace(end);
            }
            else
            {
                eiPosition = findEndMarker(start);
                if (eiPosition < 0)
                {
                    m_onError("Inline image without EI");
                    m_parser.Position = m_length;
                    return null;
                }

                // The single whitespace byte before EI (CR LF counts as one) is not image data.
                end = eiPosition;
                if (end > start && PdfParserImpl.IsWhitespace(m_parser.Buffer[end - 1]))
                {
                    end--;
                    if (end > start && m_parser.Buffer[end] == PdfParserImpl.LineFeed &&
                        m_parser.Buffer[end - 1] == PdfParserImpl.CarriageReturn)
                    {
                        end--;
                    }
                }
            }

            byte[] data = end > start ? m_parser.Buffer.getBytes(start, (int)(end - start)) : new byte[0];
            m_parser.Position = eiPosition + 2;
            return new InlineImageOperation(dictionary, data);
        }

        /// <summary>
        /// The byte count of an inline image that has no filter, from its width, height, bits per
        /// component and colour space; -1 when it can't be known (a filter, or a colour space given
        /// by a resource name other than the device ones).
        /// </summary>
        private static int getUnfilteredLength(PdfDictionaryImpl dictionary)
        {
            if (getEntry(dictionary, "F", "Filter") != null)
                return -1;

            PdfNumberImpl width = getEntry(dictionary, "W", "Width") as PdfNumberImpl;
            PdfNumberImpl height = getEntry(dictionary, "H", "Height") as PdfNumberImpl;
            if (width == null || height == null)
                return -1;

            int components;
            int bpc;
            PdfBooleanImpl isMask = getEntry(dictionary, "IM", "ImageMask") as PdfBooleanImpl;
            if (isMask != null && isMask.Value)
            {
                components = 1;
                bpc = 1;
            }
            else
            {
                PdfNumberImpl bpcNumber = getEntry(dictionary, "BPC", "BitsPerComponent") as PdfNumberImpl;
                if (bpcNumber == null)
                    return -1;

                bpc = (int)bpcNumber.IntValue;
                components = InlineImageNames.GetComponentCount(getEntry(dictionary, "CS", "ColorSpace"));
                if (components < 0)
                    return -1;
            }

            long rowBytes = (width.IntValue * components * bpc + 7) / 8;
            long total = rowBytes * height.IntValue;
            if (total < 0 || total > int.MaxValue)
                return -1;

            return (int)total;
        }

        private static PdfObjectImpl getEntry(PdfDictionaryImpl dictionary, string shortKey, string longKey)
        {
            return dictionary[shortKey] ?? dictionary[longKey];
        }

        private long skipWhitespace(long position)
        {
            while (position < m_length && PdfParserImpl.IsWhitespace(m_parser.Buffer[position]))
                position++;

            return position;
        }

        /// <summary>
        /// True when "EI" stands at the position as a whole token.
        /// </summary>
        private bool isEndAt(long position)
        {
            if (position + 2 > m_length)
                return false;

            if (m_parser.Buffer[position] != 'E' || m_parser.Buffer[position + 1] != 'I')
                return false;

            return position + 2 == m_length || !PdfParserImpl.IsRegular(m_parser.Buffer[position + 2]);
        }

        /// <summary>
        /// The first "EI" after whitespace that ends as a token, or -1.
        /// </summary>
        private long findEndMarker(long start)
        {
            for (long position = start; position + 2 <= m_length; position++)
            {
                if (position > start && !PdfParserImpl.IsWhitespace(m_parser.Buffer[position - 1]))
                    continue;

                if (isEndAt(position))
                    return position;
            }

            return -1;
        }
    }
}
