using System.Collections.Generic;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Core
{
    /// <summary>
    /// The cross-reference entries of a document, keyed by object number. Sections are read from
    /// the newest to the oldest, so an entry that is already present is never replaced by an older
    /// one.
    /// </summary>
    internal partial class XRefSection
    {
        private static readonly LogWrapper Log = new LogWrapper("XRefSection");

        private readonly Dictionary<int, XRefEntry> m_entries = new Dictionary<int, XRefEntry>();
        private int m_maxNumber;

        public delegate void EntryProcessor(int objectNumber, XRefEntry entry);

        /// <summary>
        /// Gets the highest object number listed plus one.
        /// </summary>
        public int Size => m_entries.Count == 0 ? 0 : m_maxNumber + 1;

        public int Count => m_entries.Count;

        /// <summary>
        /// Returns the entry for the object number, or a free entry when none is listed.
        /// </summary>
        public XRefEntry GetEntry(int objectNumber)
        {
            XRefEntry entry;
            if (m_entries.TryGetValue(objectNumber, out entry))
                return entry;

            return XRefEntry.Free;
        }

        public void SetEntry(int objectNumber, XRefEntry entry)
        {
            m_entries[objectNumber] = entry;
            if (objectNumber > m_maxNumber)
                m_maxNumber = objectNumber;
        }

        /// <summary>
        /// Adds an entry from an older section: it is kept only when the number is not listed yet.
        /// </summary>
        public void AddOlder(int objectNumber, XRefEntry entry)
        {
            if (!m_entries.ContainsKey(objectNumber))
                SetEntry(objectNumber, entry);
        }

        public void AddOlder(XRefSection older)
        {
            foreach (KeyValuePair<int, XRefEntry> pair in older.m_entries)
                AddOlder(pair.Key, pair.Value);
        }

        /// <summary>
        /// Adds the entries of the cross-reference stream of a hybrid file (/XRefStm): they fill
        /// the numbers that the table leaves out or lists as free.
        /// </summary>
        public void AddHidden(XRefSection stream)
        {
            foreach (KeyValuePair<int, XRefEntry> pair in stream.m_entries)
            {
                if (!GetEntry(pair.Key).InUse)
                    SetEntry(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Calls the processor for each entry in use, in ascending object number order.
        /// </summary>
        public void ForEachUsedEntry(EntryProcessor processor)
        {
            foreach (int number in GetUsedNumbers())
                processor(number, m_entries[number]);
        }

        public List<int> GetUsedNumbers()
        {
            var result = new List<int>(m_entries.Count);
            foreach (KeyValuePair<int, XRefEntry> pair in m_entries)
            {
                if (pair.Value.InUse && pair.Key > 0)
                    result.Add(pair.Key);
            }

            result.Sort();
            return result;
        }

        public bool HasCompressedEntries()
        {
            foreach (XRefEntry entry in m_entries.Values)
            {
                if (entry.Compressed)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the subsections of a cross-reference table. The parser must be placed right after
        /// the "xref" keyword; it is left before the "trailer" keyword.
        /// </summary>
        public static XRefSection ParseTable(PdfParserImpl parser)
        {
            var section = new XRefSection();
            bool firstSubsection = true;
            while (true)
            {
                long subsectionStart = parser.Position;
                PdfObjectImpl startObj = parser.GetNextObject(true);
                PdfObjectImpl countObj = parser.GetNextObject(true);
                if (startObj == null || countObj == null || !startObj.IsInteger || !countObj.IsInteger)
                {
                    parser.Position = subsectionStart;
                    break;
                }

                int start = (int)((PdfNumberImpl)startObj).IntValue;
                int count = (int)((PdfNumberImpl)countObj).IntValue;
                for (int i = 0; i < count; i++)
                {
                    PdfObjectImpl offsetObj = parser.GetNextObject(true);
                    PdfObjectImpl genObj = parser.GetNextObject(true);
                    PdfObjectImpl kind = parser.GetNextObject(true);
                    if (offsetObj == null || genObj == null || kind == null || !offsetObj.IsInteger || !genObj.IsInteger)
                        throw new UnexpectedStructureException("Cross-reference table is damaged.");

                    long offset = ((PdfNumberImpl)offsetObj).IntValue;
                    int generation = (int)((PdfNumberImpl)genObj).IntValue;
                    bool inUse = StringBytes.ByteEquals(kind, new[] { (byte)'n' });
                    if (!inUse && !StringBytes.ByteEquals(kind, new[] { (byte)'f' }))
                        throw new UnexpectedStructureException("Cross-reference table is damaged.");

                    // A table that starts its first subsection at 1 while listing the free head
                    // of the free list is a common slip of writers; the entries belong to 0..n-1.
                    if (firstSubsection && i == 0 && start == 1 && !inUse && generation == 65535)
                        start = 0;

                    section.SetEntry(start + i, new XRefEntry(offset, generation, inUse));
                }

                firstSubsection = false;
            }

            return section;
        }

        /// <summary>
        /// Reads the entries of a cross-reference stream from its dictionary and decoded data.
        /// </summary>
        public static XRefSection ParseStream(ICore provider, PdfDictionaryImpl dictionary, byte[] data)
        {
            var section = new XRefSection();

            PdfArrayImpl widthsArray = provider.GetArray(dictionary["W"]);
            if (widthsArray == null || widthsArray.Count < 3)
                throw new UnexpectedStructureException("Cross-reference stream has no valid /W entry.");

            int[] widths = new int[3];
            for (int i = 0; i < 3; i++)
                widths[i] = (int)widthsArray.GetRequiredNumber(i, provider);

            int rowLength = widths[0] + widths[1] + widths[2];
            if (rowLength <= 0)
                throw new UnexpectedStructureException("Cross-reference stream has no valid /W entry.");

            var ranges = new List<int>();
            PdfArrayImpl index = provider.GetArray(dictionary["Index"]);
            if (index != null)
            {
                for (int i = 0; i + 1 < index.Count; i += 2)
                {
                    ranges.Add((int)index.GetRequiredNumber(i, provider));
                    ranges.Add((int)index.GetRequiredNumber(i + 1, provider));
                }
            }
            else
            {
                PdfNumberImpl size = provider.GetNumber(dictionary["Size"]);
                ranges.Add(0);
                ranges.Add(size == null ? data.Length / rowLength : (int)size.IntValue);
            }

            int position = 0;
            for (int r = 0; r < ranges.Count; r += 2)
            {
                int start = ranges[r];
                int count = ranges[r + 1];
                for (int i = 0; i < count; i++)
                {
                    if (position + rowLength > data.Length)
                    {
                        Log.Warn("Cross-reference stream data is shorter than its /Index says.");
                        return section;
                    }

                    // A missing type field means type 1.
                    long type = widths[0] == 0 ? 1 : readField(data, position, widths[0]);
                    long field2 = readField(data, position + widths[0], widths[1]);
                    long field3 = readField(data, position + widths[0] + widths[1], widths[2]);
                    position += rowLength;

                    int number = start + i;
                    if (type == 0)
                        section.SetEntry(number, new XRefEntry(0, (int)field3, false));
                    else if (type == 1)
                        section.SetEntry(number, new XRefEntry(field2, (int)field3, true));
                    else if (type == 2)
                        section.SetEntry(number, XRefEntry.CreateCompressed((int)field2, (int)field3));

                    // Other types are reserved and read as references to the null object.
                }
            }

            return section;
        }

        private static long readField(byte[] data, int position, int width)
        {
            long value = 0;
            for (int i = 0; i < width; i++)
                value = (value << 8) | data[position + i];

            return value;
        }
    }
}
