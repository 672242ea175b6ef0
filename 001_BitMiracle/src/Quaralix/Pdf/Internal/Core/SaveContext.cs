namespace BitMiracle.Quaralix.Pdf.Internal.Core
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using BitMiracle.Quaralix.Pdf.Internal.Encryption;
    using BitMiracle.Quaralix.Pdf.Internal.Objects;
    using BitMiracle.Quaralix.Streams;
    /// <internalonly />
    /// <exclude />
    internal partial class SaveContext
    {
        #region Public and internal methods
        public static SaveContext Create(Stream stream)
        {
            return Create(stream, false);
        }

        public static SaveContext Create(Stream stream, bool withFormatting)
        {
            return Create(stream, null, withFormatting, null);
        }

        public static SaveContext Create(Stream stream, Encryptor e, bool withFormatting, PdfObjectImpl.ObjectIdMapper mapper)
        {
            return new SaveContext() { Stream = stream, Encryptor = e, WithFormatting = withFormatting, Mapper = mapper };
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
                    // Record the offset before writing so that the entry points at the first byte
                    // of this object in the output. The original generation and in-use flag are
                    // kept; without a source section the object's own generation is used.
                    if (xref == null)
                    {
                        WriteObject(pdfObject);
                    }
                    else
                    {
                        XRefEntry entry = getEntry(xref, objectId);
                        WriteObject(pdfObject, entry.Generation, entry.InUse);
                    }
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

        /// <summary>
        /// Writes an indirect object ("n g obj ... endobj") at the end of <see cref="Stream"/> and
        /// records its offset for the cross-reference section.
        /// </summary>
        public void WriteObject(PdfObjectImpl obj)
        {
            WriteObject(obj, obj.Generation, true);
        }

        public void WriteObject(PdfObjectImpl obj, int generation, bool inUse)
        {
            // References are written with generation 0 when object streams are used, so the
            // objects are too.
            if (WithObjectStreams)
                generation = 0;

            int id = (Mapper != null) ? Mapper(obj.ID) : obj.ID;
            m_modifications[obj.ID] = new XRefEntry(Stream.Length, generation, inUse);

            // Strings of an object are encrypted with the key of the object that holds them. The
            // key is set here once per object; streams set it again for their data.
            Encryptor originalEncryptor = Encryptor;
            if (ReferenceEquals(obj, EncryptDictionary))
                Encryptor = null;

            if (Encryptor != null)
                Encryptor.InitEncryptionKey(id, generation, false);

            // The object carries the written generation while it is written, because streams
            // build their encryption key from it.
            int originalGeneration = obj.Generation;
            obj.SetGeneration(generation);
            try
            {
                Stream.WriteAscii(string.Format(CultureInfo.InvariantCulture, "{0} {1} obj\n", id, generation));
                obj.Write(this);
                Stream.WriteAscii("\nendobj\n");
            }
            finally
            {
                obj.SetGeneration(originalGeneration);
                Encryptor = originalEncryptor;
            }
        }

        public void WriteIndirectReference(int objectId, int generation)
        {
            // An object that is not written (a reference to a missing object) is the null object.
            if (objectId <= 0)
            {
                Stream.WriteAscii("null");
                return;
            }

            Stream.WriteAscii(string.Format(CultureInfo.InvariantCulture, "{0} {1} R", objectId, generation));
        }

        /// <summary>
        /// Returns the offset at which the object with the given (source) number was written, or
        /// -1 when it was not written directly.
        /// </summary>
        public long GetWrittenOffset(int objectId)
        {
            XRefEntry entry;
            if (m_modifications.TryGetValue(objectId, out entry))
                return entry.Offset;

            return -1;
        }

        public int GetIndexInObjectStream(int objectId)
        {
            int index;
            if (m_indexInObjectStream.TryGetValue(objectId, out index))
                return index;

            return -1;
        }

        public void AddToObjectStream(PdfObjectImpl obj, ObjectStreamBuilder builder)
        {
            if (ObjectToObjectStream == null)
                ObjectToObjectStream = new Dictionary<int, ObjectStreamBuilder>();

            m_indexInObjectStream[obj.ID] = builder.AddObject(obj, this);
            ObjectToObjectStream[obj.ID] = builder;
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
        public Stream Stream;
        public Stream IntermediateStream;
        public DocumentProblems Problems;
        public ICore Provider;

        /// <summary>
        /// The /Encrypt dictionary of the output; it is written without encryption.
        /// </summary>
        public PdfObjectImpl EncryptDictionary;

        /// <summary>
        /// Objects left out because they are equal to another object, mapped to that object.
        /// </summary>
        public Dictionary<int, int> Duplicates = new Dictionary<int, int>();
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
                result = (xref != null) ? xref.GetEntry(index) : XRefEntry.Free;

            return result;
        }
        #endregion

        #region Private fields
        private Dictionary<int, XRefEntry> m_modifications = new Dictionary<int, XRefEntry>();
        private bool[] m_objectsToWrite;
        private Dictionary<int, int> m_indexInObjectStream = new Dictionary<int, int>();
        #endregion
    }
}
