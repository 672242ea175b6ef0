/*
 * Reads PDF object syntax from a stream through a StreamBackedBuffer, using one cursor (m_offset)
 * that moves toward an exclusive end limit (m_dataLength). GetNextObject skips whitespace and then
 * picks a parser from the first byte: dictionary, string, name, array, comment, number, or a bare
 * keyword or token. Each parser moves the shared cursor past the bytes it consumed, so the next
 * call starts at the following token. Arrays are read by PdfArrayImpl.FromParser calling back into
 * this parser. Dictionaries call GetNextObject repeatedly, fold "id gen R" into indirect
 * references and check whether a stream keyword follows.
 */
using System;
using System.Collections.Generic;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Streams;

#nullable enable

namespace BitMiracle.Quaralix.Pdf.Internal.Core
{
    /// <summary>
    /// Every parse method reads and moves the same cursor, so the result of a call depends on where
    /// earlier calls left it.
    /// </summary>
    internal class PdfParserImpl
    {
        /// <summary>
        /// ASCII codes of the control and whitespace bytes that the scanner tests for.
        /// </summary>
        public const byte Null = 0;
        public const byte Backspace = 8;
        public const byte Tab = 9;
        public const byte LineFeed = 10;
        public const byte FormFeed = 12;
        public const byte CarriageReturn = 13;
        public const byte Space = 32;

        private static readonly LogWrapper Log = new LogWrapper("PdfParserImpl");

        /// <summary>
        /// Indexed with the same values as m_offset, which starts at the constructor's offset.
        /// </summary>
        private StreamBackedBuffer m_data;
        private long m_offset;
        /// <summary>
        /// Compared directly with m_offset, so it is an end position rather than a byte count from
        /// the start offset.
        /// </summary>
        private long m_dataLength;
        /// <summary>
        /// Reused by FindEndstream and reallocated only when the requested size changes.
        /// </summary>
        private byte[]? m_endStreamSearchBuffer;

        /// <summary>
        /// Scratch copy of the current bare token, sized to the endstream keyword; writes wrap with
        /// a modulo, so a longer token overwrites its first bytes instead of overflowing.
        /// </summary>
        private byte[] m_unknownBuffer = new byte[StringBytes.EndStream.Length];
        private int m_unknownBufferLength = StringBytes.EndStream.Length;

        /// <summary>
        /// Starts at the stream's current position and ends at the stream's length.
        /// </summary>
        public PdfParserImpl(Stream data, Action<string> onError) : this(data, data.Position, data.Length, onError)
        {
        }

        public PdfParserImpl(Stream data, long offset, Action<string> onError) : this(data, offset, data.Length, onError)
        {
        }

        /// <summary>
        /// The count argument becomes the end limit as given, so it must be an absolute position no
        /// smaller than offset or nothing will be parsed.
        /// </summary>
        public PdfParserImpl(Stream data, long offset, long count, Action<string> onError)
        {
            m_data = new StreamBackedBuffer(data, offset);
            m_offset = offset;
            m_dataLength = count;

            OnError = onError;
        }

        public bool IgnoreComments { get; set; }
        public bool FromPageOperation { get; set; }

        public StreamBackedBuffer Buffer => m_data;

        public Stream Data => m_data.Stream;

        /// <summary>
        /// Setting this moves the cursor for the next GetNextObject call without checking it
        /// against the end limit.
        /// </summary>
        public long Position
        {
            get => m_offset;
            set => m_offset = value;
        }

        private Action<string> OnError { get; }

        /// <summary>
        /// NUL counts as whitespace here along with space, CR, LF, tab and form feed.
        /// </summary>
        public static bool IsWhitespace(byte b)
        {
            return b switch {
                Null or Space or CarriageReturn or LineFeed or Tab or FormFeed => true,
                _ => false,
            };
        }

        public static bool IsDelimiter(byte b)
        {
            char chr = (char)b;
            return chr switch {
                '(' or ')' or '<' or '>' or '[' or ']' or '{' or '}' or '/' or '%' => true,
                _ => false,
            };
        }

        /// <summary>
        /// Regular bytes are those that can continue a name, number or keyword token; the first
        /// irregular byte ends the token.
        /// </summary>
        public static bool IsRegular(byte b)
        {
            return IsWhitespace(b) == false && IsDelimiter(b) == false;
        }

        public byte GetCurrentByte()
        {
            return m_data[m_offset];
        }

        /// <summary>
        /// maxLength replaces the end limit for this and all later reads.
        /// </summary>
        public PdfObjectImpl? GetObject(long offset, long maxLength)
        {
            m_offset = offset;
            m_dataLength = maxLength;
            return GetNextObject();
        }

        public PdfObjectImpl? GetNextObject(bool allowNumbersOnly = false)
        {
            try {
                SkipWhitespaces();
                if (m_offset >= m_dataLength)
                    return null;

                PdfObjectImpl? obj = null;
                byte b = m_data[m_offset];
                char ch = (char)b;
                // With allowNumbersOnly set, the structured forms are skipped, so only a number or
                // a bare token can come back.
                if (allowNumbersOnly == false) {
                    if (ch == '%') {
                        obj = ParseComment();
                        // Recurses to return the object after the comment; each further
                        // consecutive comment adds one recursion level.
                        if (IgnoreComments && obj != null)
                            return GetNextObject();
                    } else if (ch == '(' || ch == '<') {
                        // A '(' or '<' on the last byte parses nothing here, and ParseUnknown then
                        // returns null because a delimiter is not regular.
                        if (m_offset != m_dataLength - 1) {
                            byte nextByte = m_data[m_offset + 1];
                            // Only "<<" starts a dictionary; a single '<' is a hex string and '('
                            // is always a literal string.
                            if (nextByte == '<' && ch == '<')
                                obj = parseDictionary();
                            else
                                obj = parseString();
                        }
                    } else if (ch == '/') {
                        obj = parseName();
                    } else if (ch == '[') {
                        obj = parseArray();
                    }
                }

                // Numbers are tried only when no structured form matched, including every call
                // made with allowNumbersOnly.
                if (obj == null && b.IsDigitOrSign())
                    obj = ParseNumber();

                // For a closing delimiter such as ']' or '>', neither branch matches and
                // ParseUnknown returns null, which is how the dictionary loop finds its end.
                return obj ?? ParseUnknown();
            } catch (ArgumentOutOfRangeException ex) {
                string message = "Failed to parse a PDF object";
                Log.Error(message, ex);
                OnError(message);

                return null;
            }
        }

        /// <summary>
        /// Consumes at most one whitespace byte or one CR LF pair, so any following bytes that
        /// happen to be whitespace are left in place.
        /// </summary>
        public void SkipWhitespaceBeforeInlineImage()
        {
            if (m_offset >= m_dataLength)
                return;

            byte b = m_data[m_offset];
            if (b == CarriageReturn && m_offset + 1 < m_dataLength && m_data[m_offset + 1] == LineFeed) {
                Skip(2);
            } else if (IsWhitespace(b))
                Skip(1);
        }

        public void SkipWhitespaces()
        {
            if (m_offset >= m_dataLength)
                return;

            byte b = m_data[m_offset];
            while (IsWhitespace(b)) {
                Skip(1);
                if (m_offset >= m_dataLength)
                    return;

                b = m_data[m_offset];
            }
        }

        /// <summary>
        /// Accepts LF, CR LF or a lone CR (with a warning) after the stream keyword and returns
        /// false, with the cursor unchanged, for anything else.
        /// </summary>
        public bool SkipEolMarkerAfterStream()
        {
            char b = (char)m_data[m_offset];
            char nextByte = (char)m_data[m_offset + 1];
            if (b == '\n') {
                Skip(1);
                return true;
            } else if (b == '\r' && nextByte == '\n') {
                Skip(2);
                return true;
            } else if (b == '\r') {
                Log.Warn("stream keyword is followed by carriage return only. Should have line feed after too.");
                Skip(1);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Moves forward and clamps the cursor to the end limit.
        /// </summary>
        public void Skip(int amount)
        {
            m_offset += amount;

            // Safety check
            if (m_offset > m_dataLength)
                m_offset = m_dataLength;
        }

        /// <summary>
        /// Stops on the CR or LF without consuming it.
        /// </summary>
        public void SkipUntilNewLine()
        {
            while (m_offset < m_dataLength) {
                byte b = m_data[m_offset];
                if (b == LineFeed || b == CarriageReturn)
                    return;

                m_offset++;
            }
        }

        /// <summary>
        /// Scans digit or sign bytes and also accepts 'e' or 'E' after the first byte; for "1e5 0"
        /// it stops at the space and yields the three bytes "1e5".
        /// </summary>
        public PdfObjectImpl? ParseNumber()
        {
            long end = m_offset;
            while (end < m_dataLength) {
                byte b = m_data[end];
                if (b.IsDigitOrSign() == false) {
                    bool isExponentPart = end > m_offset && (b is 101 or 69); // e or E
                    if (isExponentPart == false)
                        break;
                }

                end++;
            }

            int length = (int)(end - m_offset);
            if (length == 0)
                return null;

            PdfObjectImpl obj;
            // A lone "0" returns the shared zero instance instead of allocating a new one.
            if (length == 1 && m_data[m_offset] == 48) // 48 == zero
                obj = PdfNumberImpl.Zero;
            else
                obj = new PdfParsedNumberImpl(m_data.getBytes(m_offset, length));

            m_offset += length;
            return obj;
        }

        /// <summary>
        /// Reads a run of regular bytes and matches it against known keywords, returning null at
        /// the end limit or when the cursor is on whitespace or a delimiter.
        /// </summary>
        public PdfObjectImpl? ParseUnknown()
        {
            if (m_offset >= m_dataLength || IsRegular(m_data[m_offset]) == false)
                return null;

            long end = m_offset;
            int count = 0;
            while (end < m_dataLength) {
                byte b = m_data[end];
                if (IsRegular(b) == false)
                    break;

                m_unknownBuffer[count++ % m_unknownBufferLength] = b;
                end++;
            }

            int length = (int)(end - m_offset);
            PdfObjectImpl? result = null;
            // A lone "R" returns the shared marker that parseDictionary compares by reference when
            // building indirect references.
            if (length == 1 && m_unknownBuffer[0] == 'R')
                result = PdfUnknownImpl.R;
            else {
                // The first byte chooses which keywords to compare, and Utils.StartsWith checks
                // the collected bytes against each with the token length.
                switch (m_unknownBuffer[0]) {
                    case (byte)'t':
                        if (Utils.StartsWith(m_unknownBuffer, StringBytes.True, length))
                            result = PdfBooleanImpl.True;

                        break;
                    case (byte)'f':
                        if (Utils.StartsWith(m_unknownBuffer, StringBytes.False, length))
                            result = PdfBooleanImpl.False;

                        break;
                    case (byte)'n':
                        if (Utils.StartsWith(m_unknownBuffer, StringBytes.Null, length))
                            result = new PdfNullImpl();

                        break;
                    case (byte)'o':
                        if (Utils.StartsWith(m_unknownBuffer, StringBytes.Obj, length))
                            result = PdfUnknownImpl.Obj;

                        break;
                    case (byte)'s':
                        if (Utils.StartsWith(m_unknownBuffer, StringBytes.Stream, length))
                            result = PdfUnknownImpl.Stream;

                        break;
                    case (byte)'e':
                        if (Utils.StartsWith(m_unknownBuffer, StringBytes.EndObj, length))
                            result = PdfUnknownImpl.EndObj;
                        else if (Utils.StartsWith(m_unknownBuffer, StringBytes.EndStream, length))
                            result = PdfUnknownImpl.EndStream;

                        break;
                }

                // Any other token keeps its raw bytes; the false flag separates it from comments,
                // which ParseComment creates with true.
                if (result == null) {
                    byte[] raw = m_data.getBytes(m_offset, length);
                    result = new PdfUnknownImpl(raw, false);
                }
            }

            m_offset += length;
            return result;
        }

        /// <summary>
        /// Counts from '%' up to the CR or LF without consuming it; for "%abc\n" the length is 4,
        /// the stored text is "abc", and the cursor stops on the line feed.
        /// </summary>
        public PdfObjectImpl? ParseComment()
        {
            int length = 0;
            while (true) {
                if (m_offset + length == m_dataLength)
                    break;

                int next = m_data[m_offset + length];
                if (next == LineFeed || next == CarriageReturn)
                    break;

                length++;
            }

            PdfObjectImpl result = new PdfUnknownImpl(m_data.getBytes(m_offset + 1, length - 1), true);
            m_offset += length;
            return result;
        }

        /// <summary>
        /// Reads directly from the underlying stream and leaves that stream's position moved,
        /// without using or changing this parser's cursor.
        /// </summary>
        public long FindEndstream(long startPosition, long searchByteLimit)
        {
            Stream data = m_data.Stream;
            // Clamped so the read never exceeds searchByteLimit or runs past the stream end, and
            // is zero when startPosition is at or beyond the end.
            long amountToRead = Math.Max(Math.Min(searchByteLimit, data.Length - startPosition), 0);

            if (m_endStreamSearchBuffer == null || m_endStreamSearchBuffer.Length != amountToRead)
                m_endStreamSearchBuffer = new byte[amountToRead];

            data.Position = startPosition;
            data.Read(m_endStreamSearchBuffer, 0, m_endStreamSearchBuffer.Length);
            // The returned value comes from Utils.IndexOfWord and is relative to the search
            // buffer, so it is relative to startPosition.
            return Utils.IndexOfWord(m_endStreamSearchBuffer, StringBytes.EndStream, 0);
        }

        /// <summary>
        /// Repairs an odd list so entries pair as key and value: non-names in key position are
        /// removed, a trailing key gets a null value, and for [/A /B 1] a null is inserted after
        /// /A, giving /A null, /B 1.
        /// </summary>
        private static void fixupDictionaryEntries(List<PdfObjectImpl> entries)
        {
            int i = 0;
            while (i < entries.Count) {
                PdfObjectImpl e = entries[i];

                if (e.IsName == false) {
                    entries.RemoveAt(i);
                    // Cancels the increment at the bottom so the entry that shifted into this
                    // index is examined next.
                    i--;
                } else {
                    if (i == entries.Count - 1) {
                        entries.Insert(i + 1, new PdfNullImpl());
                        i++;
                    } else {
                        PdfObjectImpl next = entries[i + 1];
                        if (next.IsName == false) {
                            i++;
                        } else {
                            // A name followed by a final name keeps the second name as the value,
                            // so [/A /B] stays one pair.
                            if (i == entries.Count - 2) {
                                i++;
                            } else {
                                PdfObjectImpl nextNext = entries[i + 2];
                                if (nextNext.IsName == false)
                                    entries.Insert(i + 1, new PdfNullImpl());

                                i++;
                            }
                        }
                    }
                }

                i++;
            }
        }

        private PdfObjectImpl parseString()
        {
            char startChar = (char)m_data[m_offset];

            bool containsEscapes;
            // The length includes both delimiters, so anything under 2 means there was no closing
            // delimiter.
            int length = findStringLength(startChar, out containsEscapes);
            if (length < 2)
                throw new UnexpectedStructureException("Can not parse the document. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us a file for review.");

            bool hex = startChar == '<';
            // Stores the bytes between the delimiters undecoded; the escape and hex flags tell
            // PdfStringImpl how to read them.
            byte[] rawData = m_data.getBytes(m_offset + 1, length - 2);
            PdfObjectImpl result = new PdfStringImpl(rawData, containsEscapes, hex);
            m_offset += length;
            return result;
        }

        private PdfObjectImpl? parseName()
        {
            // Count includes the '/', so a bare "/" gives an empty name.
            int count = 1;
            for (long end = m_offset + 1; end < m_dataLength; end++, count++) {
                byte b = m_data[end];
                if (IsRegular(b) == false)
                    break;
            }

            PdfObjectImpl? result = PdfNameImpl.CreateFromName(m_data.getBytes(m_offset + 1, count - 1));
            m_offset += count;
            return result;
        }

        private PdfObjectImpl? parseArray()
        {
            // A '[' on the last byte is not parsed.
            if (m_offset > m_dataLength - 2)
                return null;

            m_offset++;
            // FromParser reads the elements using this parser's cursor and is expected to stop on
            // the closing bracket.
            PdfArrayImpl objects = PdfArrayImpl.FromParser(this);

            if (m_data[m_offset] != ']')
                Log.Warn(objects, "Unexpected end of array");

            // Steps over one byte whether or not it was ']', after logging a warning if it was
            // not.
            m_offset++;

            return objects;
        }

        private PdfObjectImpl? parseDictionary()
        {
            // Needs room for at least "<<>>" from the cursor.
            if (m_offset > m_dataLength - 4)
                return null;

            m_offset += 2;

            List<PdfObjectImpl> objects = new List<PdfObjectImpl>(10);
            while (true) {
                PdfObjectImpl? obj = GetNextObject();
                if (obj == null)
                    break;

                // For "/Parent 3 0 R" the list holds /Parent, 3, 0 when R arrives, and the two
                // integers are replaced by a reference to object 3 generation 0.
                if (ReferenceEquals(obj, PdfUnknownImpl.R) && objects.Count > 1) {
                    PdfObjectImpl o1 = objects[objects.Count - 1];
                    PdfObjectImpl o0 = objects[objects.Count - 2];
                    if (o1.IsInteger && o0.IsInteger) {
                        int id = (int)((PdfNumberImpl)o0).IntValue;
                        int gen = (int)((PdfNumberImpl)o1).IntValue;
                        obj = new PdfIndirectReferenceImpl(id, gen);
                        objects.RemoveAt(objects.Count - 1);
                        objects.RemoveAt(objects.Count - 1);
                    }
                }

                objects.Add(obj);
            }

            // The whole dictionary is dropped when the closing ">>" is not at the cursor.
            if (m_offset + 1 >= m_dataLength)
                return null;

            if (m_data[m_offset] != '>' || m_data[m_offset + 1] != '>')
                return null;

            m_offset += 2;

            if (objects.Count % 2 != 0) {
                fixupDictionaryEntries(objects);
            }

            // Remembers the position just after ">>"; when a token is read after the whitespace,
            // the cursor is restored there, but when none is read the skipped whitespace stays
            // consumed.
            long streamOffset = m_offset;
            SkipWhitespaces();

            PdfObjectImpl? next = null;
            if (m_offset < m_dataLength)
                next = ParseUnknown();

            if (next != null)
                m_offset = streamOffset;

            PdfDictionaryImpl dict;
            if (next != null && StringBytes.ByteEquals(next, StringBytes.Stream)) {
                // The stream dictionary records the position just after ">>", before the
                // whitespace and the stream keyword.
                dict = new PdfStreamImpl(streamOffset);
                dict.SetId(0);
            } else {
                dict = new PdfDictionaryImpl();
            }

            dict.AddRangeOfParsedObjects(objects);
            return dict;
        }

        private int findStringLength(char startChar, out bool containsEscapes)
        {
            containsEscapes = false;
            if (startChar == '(')
                return findLiteralStringLength(out containsEscapes);

            if (startChar == '<')
                return findHexStringLength();

            // Any other start character returns 0, which parseString rejects.
            return 0;
        }

        /// <summary>
        /// Counts from '&lt;' through '&gt;' inclusive; "&lt;0A1&gt;" gives 5, and parseString
        /// takes the three bytes "0A1" in between.
        /// </summary>
        private int findHexStringLength()
        {
            int length = 1; // we know 'end element' is 1 element apart
            while (m_offset + length != m_dataLength) {
                byte b = m_data[m_offset + length];
                if (b == '>') {
                    length++;
                    break;
                }

                // Whitespace is allowed inside hex strings, but any other non-hex byte throws.
                if (StringUtils.IsHexademical(b) == false && IsWhitespace(b) == false)
                    throw new UnexpectedStructureException("Can not parse the document. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us a file for review.");

                length++;
            }

            return length;
        }

        /// <summary>
        /// Tracks nested parentheses so "(a(b)c)" gives length 7; a backslash skips the following
        /// byte, so an escaped parenthesis is not counted.
        /// </summary>
        private int findLiteralStringLength(out bool containsEscapes)
        {
            int offset = (int)m_offset + 1;

            int openBracket = 1;
            int closeBracket = 0;
            containsEscapes = false;

            // Stops at the end limit when the parentheses never balance, returning the length
            // scanned so far.
            while (closeBracket != openBracket && offset < m_dataLength) {
                byte b = m_data[offset];
                if (b == ')')
                    closeBracket++;

                if (b == '(')
                    openBracket++;

                if (b == '\\') {
                    containsEscapes = true;
                    offset++; // skip the escaped character
                }

                offset++;
            }

            return (int)(offset - m_offset);
        }
    }
}
