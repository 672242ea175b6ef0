using System.Globalization;

namespace BitMiracle.Quaralix.Pdf.Internal.Core
{
    /// <summary>
    /// One cross-reference entry: an object stored at a file offset, an object stored inside an
    /// object stream, or a free entry.
    /// </summary>
    internal partial class XRefEntry
    {
        /// <summary>
        /// The entry returned for numbers that no cross-reference section lists.
        /// </summary>
        public static readonly XRefEntry Free = new XRefEntry(0, 0, false);

        public XRefEntry(long offset, int generation, bool inUse)
        {
            Offset = offset;
            Generation = generation;
            InUse = inUse;
        }

        private XRefEntry(int objectStreamNumber, int indexInStream)
        {
            InUse = true;
            ObjectStreamNumber = objectStreamNumber;
            IndexInStream = indexInStream;
        }

        /// <summary>
        /// Byte offset of "n g obj" in the file; meaningless for compressed entries.
        /// </summary>
        public long Offset { get; }

        public int Generation { get; }

        public bool InUse { get; }

        /// <summary>
        /// True for an object stored inside an object stream (an xref stream entry of type 2).
        /// </summary>
        public bool Compressed => ObjectStreamNumber > 0;

        public int ObjectStreamNumber { get; }

        public int IndexInStream { get; }

        public static XRefEntry CreateCompressed(int objectStreamNumber, int indexInStream)
        {
            return new XRefEntry(objectStreamNumber, indexInStream);
        }

        /// <summary>
        /// Formats an entry of a cross-reference table: exactly 20 bytes, end of line included.
        /// </summary>
        public static string ToString(long offset, int generation, bool inUse)
        {
            return string.Format(
                CultureInfo.InvariantCulture, "{0:D10} {1:D5} {2}\r\n", offset, generation, inUse ? 'n' : 'f');
        }
    }
}
