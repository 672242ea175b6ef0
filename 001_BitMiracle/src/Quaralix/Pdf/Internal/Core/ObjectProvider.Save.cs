using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Encryption;
using BitMiracle.Quaralix.Pdf.Internal.Linearization;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.Pdf.Internal.Core
{
    /// <summary>
    /// The saving part of the object store: which objects are written and under which numbers,
    /// the objects themselves, the cross-reference section and the trailer.
    /// </summary>
    internal partial class ObjectProvider
    {
        /// <summary>
        /// The number of objects packed into one object stream.
        /// </summary>
        private const int ObjectsPerObjectStream = 100;

        private SaveContext m_lastSave;

        /// <summary>
        /// Chooses the objects to write and their numbers in the output, and sets up encryption.
        /// The returned context gets its output stream from the caller.
        /// </summary>
        public SaveContext PrepareToSave(EncryptionDictionary encryption)
        {
            SaveOptionsImpl options = m_owner.SaveOptions;

            SaveContext context = new SaveContext();
            context.Provider = this;
            context.Compression = options.Compression;
            context.WithFormatting = !options.WriteWithoutFormatting;
            context.WithObjectStreams = options.UseObjectStreams;

            FinalizeTrailer();
            PdfDictionaryImpl trailer = m_trailer;

            // An /Encrypt entry of the source file is replaced by the one of this save, if any.
            PdfObjectImpl sourceEncrypt = trailer["Encrypt"];
            trailer.RemoveItem("Encrypt");
            if (encryption != null)
            {
                context.Encryptor = encryption.CreateEncryptorForSaving(getFirstId());
                if (context.Encryptor != null)
                {
                    PdfDictionaryImpl encryptDictionary = encryption.Dictionary;
                    Register(encryptDictionary);

                    context.EncryptDictionary = encryptDictionary;
                    trailer.Add("Encrypt", encryptDictionary);
                }
            }

            List<int> ids;
            if (options.RemoveUnusedObjects)
                ids = collectReachableObjects(trailer);
            else
                ids = collectStoredObjects(sourceEncrypt);

            ids.Sort();
            if (options.OptimizeIndirectObjects)
                findDuplicates(ids, context.Duplicates);

            int maxId = 0;
            foreach (int id in ids)
                maxId = Math.Max(maxId, id);

            bool[] objectsToWrite = new bool[maxId + 1];
            foreach (int id in ids)
            {
                if (!context.Duplicates.ContainsKey(id))
                    objectsToWrite[id] = true;
            }

            context.SetObjectsToWrite(objectsToWrite);
            assignDenseNumbers(context);
            context.Mapper = context.MapId;
            return context;
        }

        /// <summary>
        /// Writes the objects chosen by <see cref="PrepareToSave"/>, the cross-reference section
        /// and the trailer. The header is already written.
        /// </summary>
        public void Write(SaveContext context)
        {
            try
            {
                if (context.WithObjectStreams)
                {
                    writeWithObjectStreams(context);
                }
                else
                {
                    context.WriteObjects(this, null);
                    long xrefOffset = context.Stream.Length;
                    context.WriteReference(null);
                    WriteTrailer(context, context.SavedObjectCount + 1, -1);
                    WriteEndOfFile(context.Stream, xrefOffset);
                }
            }
            finally
            {
                if (context.EncryptDictionary != null)
                    UnRegister(context.EncryptDictionary);
            }

            m_lastSave = context;
        }

        /// <summary>
        /// Makes sure the trailer has an /ID entry: the first element stays the same for the
        /// life of the document, the second changes with each save.
        /// </summary>
        public void FinalizeTrailer()
        {
            PdfDictionaryImpl trailer = m_trailer;
            PdfStringImpl updated = PdfStringImpl.CreateHexString(createFileId());

            PdfStringImpl original = null;
            PdfArrayImpl ids = GetArray(trailer["ID"]);
            if (ids != null && ids.Count == 2)
                original = GetString(ids[0]);

            if (original == null)
                original = PdfStringImpl.CreateHexString(createFileId());

            SetTrailerIDs(original, updated);
        }

        public void SetTrailerIDs(PdfStringImpl original, PdfStringImpl updated)
        {
            PdfArrayImpl ids = new PdfArrayImpl();
            ids.Add(original);
            ids.Add(updated);
            m_trailer.Add("ID", ids);
        }

        /// <summary>
        /// Returns the offset in the last saved output of the object with the given number, or
        /// -1 when it was not written as a separate object.
        /// </summary>
        public long GetObjectOffset(int no)
        {
            if (m_lastSave == null)
                return -1;

            return m_lastSave.GetWrittenOffset(no);
        }

        public Linearizer CreateLinearizer(SaveContext context, Linearizer.HeaderWriter writeHeader)
        {
            return new Linearizer(this, context, m_trailer, writeHeader);
        }

        /// <summary>
        /// Writes a trailer dictionary with /Size and the /Root, /Info, /ID and /Encrypt entries
        /// of the document trailer, and /Prev when <paramref name="previousXref"/> is not
        /// negative. The numbers are written padded when <paramref name="padNumbers"/> is set, so
        /// that the trailer has the same length whatever their values.
        /// </summary>
        internal void WriteTrailer(SaveContext context, int size, long previousXref, bool padNumbers = false)
        {
            PdfDictionaryImpl trailer = m_trailer;
            Stream stream = context.Stream;

            Encryptor encryptor = context.Encryptor;
            context.Encryptor = null;

            stream.WriteAscii("trailer\n<< /Size ");
            stream.WriteAscii(formatNumber(size, padNumbers));
            writeTrailerEntries(context, trailer);
            if (previousXref >= 0)
            {
                stream.WriteAscii(" /Prev ");
                stream.WriteAscii(formatNumber(previousXref, padNumbers));
            }

            stream.WriteAscii(" >>\n");
            context.Encryptor = encryptor;
        }

        internal static void WriteEndOfFile(Stream stream, long xrefOffset)
        {
            stream.WriteAscii(string.Format(CultureInfo.InvariantCulture, "startxref\n{0}\n%%EOF\n", xrefOffset));
        }

        private static string formatNumber(long value, bool pad)
        {
            string text = value.ToString(CultureInfo.InvariantCulture);
            return pad ? text.PadRight(10) : text;
        }

        private void writeTrailerEntries(SaveContext context, PdfDictionaryImpl trailer)
        {
            foreach (string key in new string[] { "Root", "Info", "ID", "Encrypt" })
            {
                PdfObjectImpl value = trailer[key];
                if (value == null)
                    continue;

                // A reference to an object that is not written is left out.
                if (value.IsReference && context.Mapper != null && context.Mapper(value.ID) <= 0)
                    continue;

                context.Stream.WriteAscii(" /" + key + " ");
                value.Write(context);
            }
        }

        /// <summary>
        /// Returns the numbers of the objects that can be reached from the trailer's /Root,
        /// /Info and /Encrypt entries.
        /// </summary>
        private List<int> collectReachableObjects(PdfDictionaryImpl trailer)
        {
            HashSet<int> reached = new HashSet<int>();
            Stack<int> pending = new Stack<int>();
            foreach (string key in new string[] { "Root", "Info", "Encrypt" })
            {
                PdfObjectImpl value = trailer[key];
                if (value != null)
                    pushReferences(value, reached, pending);
            }

            while (pending.Count > 0)
            {
                PdfObjectImpl obj = GetObject(pending.Pop());
                if (obj != null)
                    pushReferences(obj, reached, pending);
            }

            List<int> result = new List<int>();
            foreach (int id in reached)
            {
                if (GetObject(id) != null)
                    result.Add(id);
            }

            return result;
        }

        /// <summary>
        /// Returns the numbers of all objects except those that only describe the source file:
        /// its cross-reference streams, object streams and encryption dictionary.
        /// </summary>
        private List<int> collectStoredObjects(PdfObjectImpl sourceEncrypt)
        {
            List<int> result = new List<int>();
            foreach (int id in GetObjectNumbers())
            {
                if (sourceEncrypt != null && sourceEncrypt.Indirect && sourceEncrypt.ID == id)
                    continue;

                PdfObjectImpl obj = GetObject(id);
                if (obj == null)
                    continue;

                if (obj.IsStream)
                {
                    PdfNameImpl type = GetName(((PdfStreamImpl)obj)["Type"]);
                    if (type != null && (type.Value == "XRef" || type.Value == "ObjStm"))
                        continue;
                }

                result.Add(id);
            }

            return result;
        }

        private void pushReferences(PdfObjectImpl obj, HashSet<int> reached, Stack<int> pending)
        {
            if (obj.IsReference || obj.Indirect)
            {
                if (reached.Add(obj.ID))
                    pending.Push(obj.ID);

                if (obj.IsReference)
                    return;
            }

            IndirectObjects refs = new IndirectObjects(false);
            obj.GetIndirectReferences(refs);
            foreach (PdfIndirectReferenceImpl reference in refs.Objects)
            {
                if (reached.Add(reference.ID))
                    pending.Push(reference.ID);
            }
        }

        /// <summary>
        /// Finds objects equal to an object with a lower number. Page objects and page tree
        /// nodes are kept apart even when equal, because each must appear once in the page tree.
        /// </summary>
        private void findDuplicates(List<int> ids, Dictionary<int, int> duplicates)
        {
            Dictionary<int, List<PdfObjectImpl>> byHash = new Dictionary<int, List<PdfObjectImpl>>();
            foreach (int id in ids)
            {
                PdfObjectImpl obj = GetObject(id);
                if (obj == null || isPageTreeNode(obj))
                    continue;

                MutableObject mutable = obj as MutableObject;
                int hash = (mutable != null) ? mutable.CalculateHashCode(this) : obj.GetHashCode();

                List<PdfObjectImpl> candidates;
                if (!byHash.TryGetValue(hash, out candidates))
                {
                    candidates = new List<PdfObjectImpl>();
                    byHash.Add(hash, candidates);
                }

                PdfObjectImpl original = null;
                foreach (PdfObjectImpl candidate in candidates)
                {
                    if (areEqual(obj, candidate))
                    {
                        original = candidate;
                        break;
                    }
                }

                if (original != null)
                    duplicates[id] = original.ID;
                else
                    candidates.Add(obj);
            }
        }

        private bool areEqual(PdfObjectImpl obj, PdfObjectImpl other)
        {
            // References keep their generation, so only objects of the same generation can
            // stand for each other.
            if (obj.IsStream != other.IsStream || obj.Generation != other.Generation)
                return false;

            if (!obj.IsEqualTo(other))
                return false;

            if (obj.IsStream)
                return ((PdfStreamImpl)obj).IsEqualTo((PdfStreamImpl)other, this, this);

            return true;
        }

        private bool isPageTreeNode(PdfObjectImpl obj)
        {
            PdfDictionaryImpl dictionary = obj as PdfDictionaryImpl;
            if (dictionary == null || obj.IsStream)
                return false;

            PdfNameImpl type = GetName(dictionary["Type"]);
            return type != null && (type.Value == "Page" || type.Value == "Pages" || type.Value == "Catalog");
        }

        /// <summary>
        /// Numbers the objects to write 1, 2, 3… in the order of their current numbers; a left
        /// out duplicate gets the number of the object it equals.
        /// </summary>
        private static void assignDenseNumbers(SaveContext context)
        {
            context.Mapping.Clear();
            int next = 1;
            foreach (int id in context.GetObjectsToWrite())
                context.Mapping[id] = next++;

            foreach (KeyValuePair<int, int> pair in context.Duplicates)
                context.Mapping[pair.Key] = context.Mapping[pair.Value];
        }

        private void writeWithObjectStreams(SaveContext context)
        {
            int nextNumber = context.Mapping.Count - context.Duplicates.Count + 1;

            List<PdfObjectImpl> direct = new List<PdfObjectImpl>();
            List<ObjectStreamBuilder> builders = new List<ObjectStreamBuilder>();
            ObjectStreamBuilder current = null;
            int countInCurrent = 0;
            foreach (int id in context.GetObjectsToWrite())
            {
                PdfObjectImpl obj = GetObject(id);
                if (obj == null)
                    continue;

                bool compressible = obj.MayBeUsedInObjectStreams && !obj.IsStream &&
                    !ReferenceEquals(obj, context.EncryptDictionary);
                if (!compressible)
                {
                    direct.Add(obj);
                    continue;
                }

                if (current == null || countInCurrent == ObjectsPerObjectStream)
                {
                    current = new ObjectStreamBuilder(CreateStream(0));
                    current.RegisterUsing(this);
                    context.Mapping[current.StreamId] = nextNumber++;
                    builders.Add(current);
                    countInCurrent = 0;
                }

                context.AddToObjectStream(obj, current);
                countInCurrent++;
            }

            PdfStreamImpl xrefStream = null;
            try
            {
                foreach (PdfObjectImpl obj in direct)
                    context.WriteObject(obj);

                foreach (ObjectStreamBuilder builder in builders)
                    builder.Write(context);

                xrefStream = new PdfStreamImpl();
                Register(xrefStream);
                int xrefNumber = nextNumber++;
                context.Mapping[xrefStream.ID] = xrefNumber;

                long xrefOffset = context.Stream.Length;
                writeCrossReferenceStream(context, xrefStream, xrefNumber, xrefOffset);
                WriteEndOfFile(context.Stream, xrefOffset);
            }
            finally
            {
                foreach (ObjectStreamBuilder builder in builders)
                    UnRegister(GetObject(builder.StreamId));

                if (xrefStream != null)
                    UnRegister(xrefStream);
            }
        }

        /// <summary>
        /// Writes the cross-reference stream (PDF 32000-1:2008, 7.5.8), which also carries the
        /// trailer entries. It is the last object, numbered <paramref name="xrefNumber"/>.
        /// </summary>
        private void writeCrossReferenceStream(SaveContext context, PdfStreamImpl xrefStream, int xrefNumber, long xrefOffset)
        {
            int size = xrefNumber + 1;
            long[] offsets = new long[size];
            int[] objectStreams = new int[size];
            int[] indexes = new int[size];
            foreach (KeyValuePair<int, int> pair in context.Mapping)
            {
                if (context.Duplicates.ContainsKey(pair.Key))
                    continue;

                int number = pair.Value;
                long offset = context.GetWrittenOffset(pair.Key);
                if (offset >= 0)
                {
                    offsets[number] = offset;
                }
                else if (context.ObjectToObjectStream != null)
                {
                    ObjectStreamBuilder builder;
                    if (context.ObjectToObjectStream.TryGetValue(pair.Key, out builder))
                    {
                        objectStreams[number] = context.Mapper(builder.StreamId);
                        indexes[number] = context.GetIndexInObjectStream(pair.Key);
                    }
                }
            }

            offsets[xrefNumber] = xrefOffset;

            int offsetWidth = bytesNeeded(Math.Max(xrefOffset, size));
            MemoryStream data = new MemoryStream();
            for (int number = 0; number < size; number++)
            {
                if (objectStreams[number] > 0)
                    writeXrefStreamEntry(data, 2, objectStreams[number], offsetWidth, indexes[number]);
                else if (number > 0 && (offsets[number] > 0 || number == xrefNumber))
                    writeXrefStreamEntry(data, 1, offsets[number], offsetWidth, 0);
                else
                    writeXrefStreamEntry(data, 0, 0, offsetWidth, number == 0 ? 65535 : 0);
            }

            xrefStream.AddName("Type", "XRef");
            xrefStream.AddNumber("Size", size);
            PdfArrayImpl widths = new PdfArrayImpl();
            widths.AddNumber(1);
            widths.AddNumber(offsetWidth);
            widths.AddNumber(2);
            xrefStream.Add("W", widths);

            PdfDictionaryImpl trailer = m_trailer;
            foreach (string key in new string[] { "Root", "Info", "ID", "Encrypt" })
            {
                PdfObjectImpl value = trailer[key];
                if (value != null && (!value.IsReference || context.Mapper(value.ID) > 0))
                    xrefStream.Add(key, value);
            }

            data.Position = 0;
            xrefStream.SetStream(this, data, Filter.None);

            // The cross-reference stream is never encrypted.
            Encryptor encryptor = context.Encryptor;
            context.Encryptor = null;
            context.WriteObject(xrefStream);
            context.Encryptor = encryptor;
        }

        private static int bytesNeeded(long value)
        {
            int bytes = 1;
            while (value > 0xFF)
            {
                value >>= 8;
                bytes++;
            }

            return bytes;
        }

        private static void writeXrefStreamEntry(Stream data, int type, long field2, int width2, int field3)
        {
            data.WriteByte((byte)type);
            for (int i = width2 - 1; i >= 0; i--)
                data.WriteByte((byte)(field2 >> (8 * i)));

            data.WriteByte((byte)(field3 >> 8));
            data.WriteByte((byte)field3);
        }

        private byte[] createFileId()
        {
            string seed = string.Format(CultureInfo.InvariantCulture, "{0}|{1}|{2}",
                DateTime.UtcNow.Ticks, Guid.NewGuid(), m_owner.Id);
            return PDFUtils.MD5HashRaw(System.Text.Encoding.UTF8.GetBytes(seed));
        }
    }
}
