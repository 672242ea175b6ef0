namespace BitMiracle.Quaralix.Pdf.Internal.Core
{
    using System.Collections.Generic;
    using System.Globalization;
    using BitMiracle.Quaralix.Pdf.Internal.Encryption;
    using BitMiracle.Quaralix.Pdf.Internal.Objects;
    using BitMiracle.Quaralix.Streams;
    /// <internalonly />
    /// <exclude />
    internal class XRefStateBeforeSave
    {
        #region Public and internal methods
        public static XRefStateBeforeSave Create(VirtualStream stream)
        {
            return Create(stream, false);
        }

        public static XRefStateBeforeSave Create(VirtualStream stream, bool withFormatting)
        {
            return Create(stream, null, withFormatting, null);
        }

        public static XRefStateBeforeSave Create(VirtualStream stream, Encryptor e, bool withFormatting, PdfObjectImpl.ObjectIdMapper mapper)
        {
            return new XRefStateBeforeSave() { Stream = stream, Encryptor = e, WithFormatting = withFormatting, Mapper = mapper };
        }

        public IEnumerable<int> GetObjectsToWrite()
        {
            for (int i = 0; i < m_objectsToWrite.Length; ++i)
            {
                if (!m_objectsToWrite[i])
                    continue;

                yield return i;
            }
        }

        public int GetMaxId()
        {
            // The array is indexed by object id, so its last index is the highest id.
            return (m_objectsToWrite.Length - 1);
        }

        public void SetObjectsToWrite(bool[] objectsToWrite)
        {
            m_objectsToWrite = objectsToWrite;
        }

        public void WriteObjects(ICore provider, XRefSection xref)
        {
            // Reset so that a repeated save does not keep counting from the previous one.
            SavedObjectCount = 0;

            foreach (int objectId in GetObjectsToWrite())
            {
                PdfObjectImpl pdfObject = provider.GetObject(objectId);
                if (pdfObject != null)
                {
                    XRefEntry entry = getEntry(xref, objectId);
                    // Record the offset before writing so that the entry points at the first byte
                    // of this object in the output. The original generation and in-use flag are
                    // kept.
                    m_modifications[objectId] = new XRefEntry(Stream.Length, entry.Generation, entry.InUse);
                    Utils.WriteObject(this, pdfObject);
                }

                // Counted even when the provider returns no object. SavedObjectCount must equal
                // the number of entries WriteReference emits for these ids, since both loops walk
                // the same sequence.
                SavedObjectCount++;
            }
        }

        public void WriteReference(XRefSection xref)
        {
            Stream.WriteAscii("xref\n");
            // The subsection starts at object 0, and its size is the saved objects plus the
            // leading free entry for object 0.
            Stream.WriteAscii(string.Format(CultureInfo.InvariantCulture, "{0} {1}\n", 0, SavedObjectCount + 1));

            const int NullObjectGeneration = 65535;
            string nullObjectEntry = XRefEntry.ToString(0, NullObjectGeneration, false);
            string entryAsString = nullObjectEntry;
            Stream.WriteAscii(entryAsString);

            // Run this only after WriteObjects, so that getEntry returns the new offsets recorded
            // in m_modifications instead of the positions in the source file.
            foreach (int objectId in GetObjectsToWrite())
            {
                XRefEntry entry = getEntry(xref, objectId);
                // An entry that is not in use is written the same way as the object 0 entry.
                if (!entry.InUse)
                    entryAsString = nullObjectEntry;
                else
                    entryAsString = XRefEntry.ToString(entry.Offset, entry.Generation, true);

                Stream.WriteAscii(entryAsString);
            }
        }

        public int IdentityMapId(int existingId)
        {
            return existingId;
        }

        public int MapId(int existingId)
        {
            int result;
            // An id with no mapping yields 0.
            Mapping.TryGetValue(existingId, out result);
            return result;
        }
        #endregion

        #region Public and internal fields
        public Dictionary<int, int> Mapping = new Dictionary<int, int>();
        public Encryptor Encryptor;
        public Dictionary<int, ObjectStreamBuilder> ObjectToObjectStream;
        public int ObjectStreamCount;
        public PdfObjectImpl.ObjectIdMapper Mapper;
        public int SavedObjectCount;
        public bool WithFormatting;
        public PdfCompression Compression;
        public bool WithObjectStreams;
        public VirtualStream Stream;
        public DocumentProblems Problems;
        public ICore Provider;
        #endregion

        #region Private methods
        /// <summary>
        /// Offsets recorded during this save take precedence over the entries in the source
        /// cross-reference section.
        /// </summary>
        private XRefEntry getEntry(XRefSection xref, int index)
        {
            XRefEntry result;
            if (!m_modifications.TryGetValue(index, out result))
                result = xref.GetEntry(index);

            return result;
        }
        #endregion

        #region Private fields
        private Dictionary<int, XRefEntry> m_modifications = new Dictionary<int, XRefEntry>();
        private bool[] m_objectsToWrite;
        #endregion
    }
}
