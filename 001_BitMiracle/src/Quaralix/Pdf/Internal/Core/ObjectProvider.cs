using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Encryption;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.Pdf.Internal.Core
{
    /// <summary>
    /// The store of a document's indirect objects. Objects of a parsed file are loaded on first
    /// use from the cross-reference data (file offsets or object streams); registered objects
    /// live in the same table. This part reads; ObjectProvider.Save.cs writes.
    /// </summary>
    /// <remarks>
    /// The saving part uses m_trailer (the document trailer: Root, Info, ID, Size) and reaches
    /// the objects through GetObject and GetObjectNumbers.
    /// </remarks>
    internal partial class ObjectProvider : ICore
    {
        private static readonly LogWrapper Log = new LogWrapper("ObjectProvider");

        /// <summary>
        /// Limit for chains of references that point to references.
        /// </summary>
        private const int MaxReferenceChain = 32;

        private const int CopyBufferSize = 64 * 1024;

        private readonly IDocument m_owner;
        private readonly IPdfStreamProvider m_streamProvider;

        private Stream m_stream;
        private PdfParserImpl m_parser;
        private long m_headerOffset;

        private XRefSection m_xref = new XRefSection();
        private PdfDictionaryImpl m_trailer = new PdfDictionaryImpl();
        private readonly Dictionary<int, PdfObjectImpl> m_objects = new Dictionary<int, PdfObjectImpl>();
        private readonly HashSet<int> m_removed = new HashSet<int>();
        private int m_maxObjectNumber;

        private readonly Dictionary<int, StreamDecoder> m_decoders = new Dictionary<int, StreamDecoder>();
        private readonly Dictionary<int, ObjectStreamContents> m_objectStreams = new Dictionary<int, ObjectStreamContents>();
        private readonly List<Stream> m_keptStreams = new List<Stream>();
        private readonly HashSet<int> m_objectsBeingLoaded = new HashSet<int>();

        private Encryptor m_decryptor;
        private int m_encryptDictionaryNumber = -1;
        private bool m_repaired;
        private bool m_disposed;
        private byte[] m_copyBuffer;

        /// <summary>
        /// Receives the messages passed to OnError, besides the log.
        /// </summary>
        private Action<string> m_errorHandler;

        private DocumentCatalog m_catalog;
        private InfoImpl m_info;

        /// <summary>
        /// Creates the store of a new, empty document.
        /// </summary>
        public ObjectProvider(IDocument owner, IPdfStreamProvider streamProvider)
        {
            m_owner = owner;
            m_streamProvider = streamProvider ?? new MemoryStreamProvider();
        }

        /// <summary>
        /// Creates the store of the document in the stream and reads its cross-reference data.
        /// A file whose cross-reference data is missing or damaged is scanned to rebuild it.
        /// </summary>
        public ObjectProvider(IDocument owner, IPdfStreamProvider streamProvider, Stream stream)
            : this(owner, streamProvider)
        {
            m_stream = stream ?? throw new ArgumentNullException("stream");
            m_parser = new PdfParserImpl(m_stream, 0, m_stream.Length, OnError);
            m_parser.IgnoreComments = true;
            readCrossReference();
        }

        /// <summary>
        /// Creates a store over the parser's data without cross-reference data; objects are added
        /// by the caller as they are read.
        /// </summary>
        protected ObjectProvider(PdfParserImpl parser, Action<string> onError)
            : this((IDocument)null, null)
        {
            m_parser = parser;
            m_stream = parser.Data;
            m_errorHandler = onError;
        }

        public IPdfStreamProvider StreamProvider => m_streamProvider;

        /// <summary>
        /// True when the source file stores objects in object streams.
        /// </summary>
        public bool UsesObjectStreams { get; private set; }

        public void Dispose()
        {
            if (m_disposed)
                return;

            foreach (StreamDecoder decoder in m_decoders.Values)
                disposeStream(decoder.Stream);

            foreach (Stream kept in m_keptStreams)
                disposeStream(kept);

            m_decoders.Clear();
            m_keptStreams.Clear();
            m_objectStreams.Clear();
            m_objects.Clear();
            m_disposed = true;
        }

        public void OnError(string message)
        {
            Log.Warn(message);
            m_errorHandler?.Invoke(message);
        }

        #region Streams

        public byte[] GetCopyBuffer()
        {
            if (m_copyBuffer == null)
                m_copyBuffer = new byte[CopyBufferSize];

            return m_copyBuffer;
        }

        public Stream CreateStream(int capacity)
        {
            return m_streamProvider.GetStream(Math.Max(capacity, 0));
        }

        public Stream CreateStream(byte[] bytes)
        {
            Stream stream = CreateStream(bytes.Length);
            stream.Write(bytes, 0, bytes.Length);
            stream.Position = 0;
            return stream;
        }

        public Stream CreateStream(string fileName)
        {
            using (var file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                return CreateStream(file);
        }

        /// <summary>
        /// Copies the whole stream, from its start, into a new stream.
        /// </summary>
        public Stream CreateStream(Stream stream)
        {
            Stream result = CreateStream(stream.CanSeek ? (int)stream.Length : 0);
            if (stream.CanSeek)
                stream.Position = 0;

            StreamUtils.WriteTo(GetCopyBuffer(), stream, result);
            result.Position = 0;
            return result;
        }

        public PdfStreamImpl CreateAndRegisterStream(Stream contents)
        {
            PdfStreamImpl stream = PdfStreamImpl.FromStream(contents);
            Register(stream);
            return stream;
        }

        /// <summary>
        /// Reads the data of a stream object from the source file and decrypts it. The offset is
        /// the position right after the stream dictionary, before the "stream" keyword. When the
        /// data is not followed by "endstream", the length is taken from where that keyword is.
        /// </summary>
        public Stream GetStream(int objectNumber, int generation, long streamOffset, int length, bool isMetadata)
        {
            byte[] data = readStreamData(streamOffset, length);
            if (data == null)
                return CreateStream(0);

            if (m_decryptor != null && objectNumber > 0 && objectNumber != m_encryptDictionaryNumber &&
                !(isMetadata && !m_decryptor.EncryptsMetadata))
            {
                m_decryptor.InitEncryptionKey(objectNumber, generation, true);
                data = m_decryptor.DecryptStream(data, 0, data.Length);
            }

            return CreateStream(data);
        }

        public StreamDecoder GetStreamDecoder(int objNumber)
        {
            StreamDecoder decoder;
            m_decoders.TryGetValue(objNumber, out decoder);
            return decoder;
        }

        public void KeepStreamDecoder(int objNumber, StreamDecoder decoder)
        {
            // Only objects with a number can be found again; a direct stream has none.
            if (objNumber <= 0)
                return;

            if (decoder == null)
                m_decoders.Remove(objNumber);
            else
                m_decoders[objNumber] = decoder;
        }

        /// <summary>
        /// Keeps a decoded stream until the store is disposed.
        /// </summary>
        public Stream KeepDecodedStream(Stream decoded)
        {
            if (decoded != null)
                m_keptStreams.Add(decoded);

            return decoded;
        }

        private void disposeStream(Stream stream)
        {
            MemoryStream memory = stream as MemoryStream;
            if (memory != null)
                m_streamProvider.ReleaseStream(memory);
            else if (stream != null)
                stream.Dispose();
        }

        #endregion

        #region Objects

        public bool HasObjectWithNumber(int no)
        {
            if (m_objects.ContainsKey(no))
                return true;

            return !m_removed.Contains(no) && m_xref.GetEntry(no).InUse;
        }

        /// <summary>
        /// Returns the indirect object with the number, loading it from the file on first use, or
        /// null when there is no such object.
        /// </summary>
        public PdfObjectImpl GetObject(int no)
        {
            PdfObjectImpl obj;
            if (m_objects.TryGetValue(no, out obj))
                return obj;

            if (no <= 0 || m_removed.Contains(no) || m_stream == null)
                return null;

            XRefEntry entry = m_xref.GetEntry(no);
            if (!entry.InUse)
                return null;

            // A damaged file may hold an object stream that lists itself, or a Length that refers
            // back to its own stream.
            if (!m_objectsBeingLoaded.Add(no))
                return null;

            try
            {
                obj = loadObject(no, entry);
                if (obj == null && !m_repaired)
                {
                    OnError(string.Format(CultureInfo.InvariantCulture,
                        "Object {0} is not where the cross-reference data says.", no));
                    repair();
                    entry = m_xref.GetEntry(no);
                    if (entry.InUse)
                        obj = loadObject(no, entry);
                }
            }
            finally
            {
                m_objectsBeingLoaded.Remove(no);
            }

            if (obj == null)
                return null;

            m_objects[no] = obj;
            return obj;
        }

        /// <summary>
        /// Adds an object to the store. An object without a number gets the next free one.
        /// </summary>
        public void Register(PdfObjectImpl obj)
        {
            if (obj.ID <= 0)
            {
                int number = Math.Max(m_maxObjectNumber, m_xref.Size - 1) + 1;
                obj.SetId(number);
                obj.SetGeneration(0);
            }

            m_objects[obj.ID] = obj;
            m_removed.Remove(obj.ID);
            if (obj.ID > m_maxObjectNumber)
                m_maxObjectNumber = obj.ID;
        }

        public void UnRegister(PdfObjectImpl obj)
        {
            if (obj == null || obj.ID <= 0)
                return;

            m_objects.Remove(obj.ID);
            m_decoders.Remove(obj.ID);
            m_removed.Add(obj.ID);
        }

        /// <summary>
        /// Every object chosen for saving is written whole, so a change needs no record.
        /// </summary>
        public void MarkAsModified(PdfObjectImpl obj)
        {
        }

        /// <summary>
        /// Lists the numbers of all objects in use, loaded or not, in ascending order.
        /// </summary>
        public List<int> GetObjectNumbers()
        {
            var numbers = new SortedSet<int>();
            foreach (int no in m_xref.GetUsedNumbers())
            {
                if (!m_removed.Contains(no))
                    numbers.Add(no);
            }

            foreach (int no in m_objects.Keys)
                numbers.Add(no);

            return new List<int>(numbers);
        }

        /// <summary>
        /// Calls the action for each object in use, loading objects as needed.
        /// </summary>
        public void ForEachObject(Action<PdfObjectImpl> action)
        {
            foreach (int no in GetObjectNumbers())
            {
                PdfObjectImpl obj = GetObject(no);
                if (obj != null)
                    action(obj);
            }
        }

        public bool ObjectIsCompressed(PdfObjectImpl obj)
        {
            if (obj == null || obj.ID <= 0)
                return false;

            return m_xref.GetEntry(obj.ID).Compressed;
        }

        public PdfObjectImpl GetDirectObject(PdfObjectImpl obj)
        {
            for (int i = 0; obj != null && obj.IsReference; i++)
            {
                if (i == MaxReferenceChain)
                    return null;

                obj = GetObject(obj.ID);
            }

            return obj;
        }

        public T GetObject<T>(PdfObjectImpl obj) where T : PdfObjectImpl
        {
            return GetDirectObject(obj) as T;
        }

        public PdfDictionaryImpl GetDictionary(PdfObjectImpl obj)
        {
            return GetDirectObject(obj) as PdfDictionaryImpl;
        }

        public PdfDictionaryImpl GetRequiredDictionary(PdfObjectImpl obj)
        {
            PdfDictionaryImpl dict = GetDictionary(obj);
            if (dict == null)
                throw new UnexpectedStructureException("A required dictionary is missing. Unexpected PDF structure.");

            return dict;
        }

        /// <summary>
        /// Returns the dictionary stored under the name in the object (a dictionary). A direct
        /// dictionary there is made indirect first.
        /// </summary>
        public PdfDictionaryImpl GetIndirectDictionary(PdfObjectImpl obj, string name)
        {
            PdfDictionaryImpl container = GetDictionary(obj);
            if (container == null)
                return null;

            PdfDictionaryImpl dict = GetDictionary(container[name]);
            if (dict != null && !dict.Indirect)
            {
                Register(dict);
                container.Add(name, dict);
            }

            return dict;
        }

        public PdfStreamImpl GetStream(PdfObjectImpl obj)
        {
            return GetDirectObject(obj) as PdfStreamImpl;
        }

        public PdfArrayImpl GetArray(PdfObjectImpl obj)
        {
            return GetDirectObject(obj) as PdfArrayImpl;
        }

        public PdfNumberImpl GetNumber(PdfObjectImpl obj)
        {
            return GetDirectObject(obj) as PdfNumberImpl;
        }

        public PdfNameImpl GetName(PdfObjectImpl obj)
        {
            return GetDirectObject(obj) as PdfNameImpl;
        }

        public PdfStringImpl GetString(PdfObjectImpl obj)
        {
            return GetDirectObject(obj) as PdfStringImpl;
        }

        public PdfBooleanImpl GetBool(PdfObjectImpl obj)
        {
            return GetDirectObject(obj) as PdfBooleanImpl;
        }

        #endregion

        #region Document-level data

        /// <summary>
        /// Sets up decryption when the trailer names an /Encrypt dictionary. Returns that
        /// dictionary, or null for a file that is not encrypted. Throws
        /// IncorrectPasswordException when the password opens neither as user nor as owner.
        /// </summary>
        public EncryptionDictionary PrepareEncryption(string password)
        {
            PdfObjectImpl encryptObj = m_trailer["Encrypt"];
            if (encryptObj == null || encryptObj.IsNull)
                return null;

            if (encryptObj.IsReference)
                m_encryptDictionaryNumber = encryptObj.ID;

            PdfDictionaryImpl encryptDict = GetDictionary(encryptObj);
            if (encryptDict == null)
                throw new UnexpectedStructureException("The /Encrypt entry of the trailer is not a dictionary.");

            var dictionary = new EncryptionDictionary(this, encryptDict);
            m_decryptor = dictionary.CreateEncryptor(password, getFirstId());

            // Objects read so far were not decrypted; they are read again when next asked for.
            m_objects.Remove(m_encryptDictionaryNumber);
            clearLoadedObjects();

            // The encryption of a saved document is set up anew, not copied from the source.
            m_trailer.RemoveItem("Encrypt");
            return dictionary;
        }

        /// <summary>
        /// Stores the file identifiers of the trailer as 16-byte hexadecimal strings.
        /// </summary>
        public void ConvertIdsToBinary()
        {
            PdfArrayImpl ids = GetArray(m_trailer["ID"]);
            if (ids == null)
                return;

            PdfArrayImpl converted = new PdfArrayImpl();
            for (int i = 0; i < ids.Count; i++)
            {
                PdfStringImpl id = GetString(ids[i]);
                if (id == null)
                    return;

                converted.Add(ParserUtils.IdToBinary(id.GetBytes()));
            }

            m_trailer.Add("ID", converted);
        }

        /// <summary>
        /// Makes the /Contents of signature values hexadecimal strings, the form signatures are
        /// written in.
        /// </summary>
        public void ConvertSignatureToBinary()
        {
            PdfDictionaryImpl root = GetDictionary(m_trailer["Root"]);
            PdfDictionaryImpl acroForm = root == null ? null : GetDictionary(root["AcroForm"]);
            PdfArrayImpl fields = acroForm == null ? null : GetArray(acroForm["Fields"]);
            if (fields == null)
                return;

            var visited = new HashSet<PdfDictionaryImpl>();
            var pending = new Stack<PdfDictionaryImpl>();
            foreach (PdfObjectImpl item in fields)
            {
                PdfDictionaryImpl field = GetDictionary(item);
                if (field != null)
                    pending.Push(field);
            }

            while (pending.Count > 0)
            {
                PdfDictionaryImpl field = pending.Pop();
                if (!visited.Add(field))
                    continue;

                PdfNameImpl type = GetName(field["FT"]);
                PdfDictionaryImpl value = GetDictionary(field["V"]);
                if (type != null && type.Value == "Sig" && value != null)
                {
                    PdfStringImpl contents = GetString(value["Contents"]);
                    if (contents != null && !contents.IsHex)
                        value.Add("Contents", PdfStringImpl.CreateHexString(contents.GetBytes()));
                }

                PdfArrayImpl kids = GetArray(field["Kids"]);
                if (kids == null)
                    continue;

                foreach (PdfObjectImpl kid in kids)
                {
                    PdfDictionaryImpl kidDict = GetDictionary(kid);
                    if (kidDict != null)
                        pending.Push(kidDict);
                }
            }
        }

        /// <summary>
        /// True when the trailer's /Root is a dictionary with a /Pages entry. When it is not and
        /// the file was not scanned yet, the file is scanned once and the check is repeated.
        /// </summary>
        public bool CatalogDictionaryIsValid()
        {
            if (catalogIsValid())
                return true;

            if (m_repaired || m_stream == null)
                return false;

            OnError("Document catalog not found through the cross-reference data.");
            repair();
            return catalogIsValid();
        }

        public DocumentCatalog GetCatalog()
        {
            if (m_catalog != null)
                return m_catalog;

            PdfDictionaryImpl root = GetDictionary(m_trailer["Root"]);
            if (root == null)
            {
                m_catalog = DocumentCatalog.Create(m_owner, this);
                m_trailer.Add("Root", m_catalog.Dictionary);
            }
            else
            {
                m_catalog = new DocumentCatalog(m_owner, this, root);
            }

            return m_catalog;
        }

        /// <summary>
        /// Returns the document information dictionary, creating an empty one when the trailer
        /// has none.
        /// </summary>
        public InfoImpl GetInfoDictionary()
        {
            if (m_info != null)
                return m_info;

            PdfDictionaryImpl info = GetDictionary(m_trailer["Info"]);
            if (info == null)
            {
                info = new PdfDictionaryImpl();
                Register(info);
                m_trailer.Add("Info", info);
            }

            m_info = new InfoImpl(this, info);
            return m_info;
        }

        /// <summary>
        /// Returns the page dictionaries of the page tree in document order. When the tree yields
        /// none, every object with /Type /Page is returned.
        /// </summary>
        public List<PdfDictionaryImpl> FindPageObjects()
        {
            var result = new List<PdfDictionaryImpl>();
            var visited = new HashSet<PdfDictionaryImpl>();
            PdfDictionaryImpl root = GetDictionary(m_trailer["Root"]);
            if (root != null)
                collectPages(GetDictionary(root["Pages"]), result, visited, 0);

            if (result.Count != 0)
                return result;

            foreach (int no in GetObjectNumbers())
            {
                PdfDictionaryImpl dict = GetObject(no) as PdfDictionaryImpl;
                if (dict != null && !dict.IsStream && hasType(dict, "Page"))
                    result.Add(dict);
            }

            return result;
        }

        /// <summary>
        /// Compares the objects of two stores number by number.
        /// </summary>
        public bool IsEqualTo(ObjectProvider other)
        {
            List<int> numbers = GetObjectNumbers();
            List<int> otherNumbers = other.GetObjectNumbers();
            if (numbers.Count != otherNumbers.Count)
                return false;

            for (int i = 0; i < numbers.Count; i++)
            {
                if (numbers[i] != otherNumbers[i])
                    return false;

                PdfObjectImpl obj = GetObject(numbers[i]);
                PdfObjectImpl otherObj = other.GetObject(otherNumbers[i]);
                if (obj == null || otherObj == null)
                {
                    if (obj != otherObj)
                        return false;

                    continue;
                }

                if (obj.IsStream && otherObj.IsStream)
                {
                    if (!((PdfStreamImpl)obj).IsEqualTo((PdfStreamImpl)otherObj, this, other))
                        return false;
                }
                else if (!obj.IsEqualTo(otherObj))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Copies every object of the other store into this one under new numbers, and returns
        /// the new number of the other store's catalog.
        /// </summary>
        public int AppendObjectsFrom(ObjectProvider other)
        {
            var links = new IndirectObjects(false);
            var mapping = new Dictionary<int, int>();
            var objects = new List<PdfObjectImpl>();
            other.ForEachObject(objects.Add);

            foreach (PdfObjectImpl obj in objects)
            {
                if (obj.IsStream)
                    ((PdfStreamImpl)obj).PrepareStream(other);

                obj.GetIndirectReferences(links);
            }

            foreach (PdfObjectImpl obj in objects)
            {
                int oldId = obj.ID;
                obj.SetId(-1);
                Register(obj);
                if (obj.IsStream)
                    ((PdfStreamImpl)obj).MigrateStream(other, this);

                mapping[oldId] = obj.ID;
            }

            foreach (PdfIndirectReferenceImpl reference in links.Objects)
            {
                int newId;
                mapping.TryGetValue(reference.ID, out newId);
                reference.SetId(newId);
            }

            PdfObjectImpl otherRoot = other.m_trailer["Root"];
            int rootId;
            if (otherRoot != null && otherRoot.IsReference && mapping.TryGetValue(otherRoot.ID, out rootId))
                return rootId;

            PdfDictionaryImpl root = other.GetDictionary(otherRoot);
            return root == null ? 0 : root.ID;
        }

        #endregion

        #region Reading the cross-reference data

        private void readCrossReference()
        {
            m_headerOffset = Math.Max(PdfFileImpl.FindPdfHeader(m_stream), 0);
            try
            {
                long startXref = findStartXref();
                if (startXref < 0)
                    throw new UnexpectedStructureException("startxref not found.");

                readSections(startXref);
                if (m_trailer["Root"] == null)
                    throw new UnexpectedStructureException("The trailer has no /Root entry.");
            }
            catch (Exception e) when (e is PdfException || e is ArgumentOutOfRangeException || e is InvalidCastException)
            {
                Log.Error("Failed to read the cross-reference data", e);
                OnError("The cross-reference data is damaged; the file is scanned to rebuild it.");
                repair();
            }

            // The objects read while following the cross-reference data are read again when
            // asked for, once decryption is set up.
            clearLoadedObjects();
            m_maxObjectNumber = Math.Max(m_maxObjectNumber, m_xref.Size - 1);
            UsesObjectStreams = m_xref.HasCompressedEntries();
        }

        private long findStartXref()
        {
            int size = (int)Math.Min(ParserUtils.TrailerSearchSize, m_stream.Length);
            byte[] tail = new byte[size];
            m_stream.Position = m_stream.Length - size;
            m_stream.ReadFully(tail);

            int found = Utils.IndexOf(tail, StringBytes.StartXref, tail.Length, true);
            if (found < 0)
                return -1;

            m_parser.Position = m_stream.Length - size + found + StringBytes.StartXref.Length;
            PdfObjectImpl offset = m_parser.GetNextObject(true);
            if (offset == null || !offset.IsInteger)
                return -1;

            return ((PdfNumberImpl)offset).IntValue;
        }

        /// <summary>
        /// Follows the chain of sections from the newest one through /Prev. Entries of newer
        /// sections win over older ones.
        /// </summary>
        private void readSections(long offset)
        {
            var section = new XRefSection();
            var trailers = new List<PdfDictionaryImpl>();
            var visited = new HashSet<long>();
            while (offset >= 0 && visited.Add(offset))
            {
                PdfDictionaryImpl trailer;
                XRefSection current = readSection(offset, out trailer);
                if (current == null && m_headerOffset > 0)
                    current = readSection(offset + m_headerOffset, out trailer);

                if (current == null)
                    throw new UnexpectedStructureException("No cross-reference section at the offset given.");

                section.AddOlder(current);
                trailers.Add(trailer);

                PdfNumberImpl prev = trailer["Prev"] as PdfNumberImpl;
                offset = prev == null ? -1 : prev.IntValue;
            }

            m_xref = section;
            m_trailer = mergeTrailers(trailers);
        }

        /// <summary>
        /// Reads a cross-reference table with its trailer (and the stream named by /XRefStm in a
        /// hybrid file), or a cross-reference stream. Returns null when neither starts there.
        /// </summary>
        private XRefSection readSection(long offset, out PdfDictionaryImpl trailer)
        {
            trailer = null;
            if (offset < 0 || offset >= m_stream.Length)
                return null;

            m_parser.Position = offset;
            PdfObjectImpl keyword = m_parser.GetNextObject();
            if (StringBytes.ByteEquals(keyword, StringBytes.Xref))
            {
                XRefSection section = XRefSection.ParseTable(m_parser);
                trailer = ObjectBuilder.CreateTrailer(m_parser, m_parser.Position);
                if (trailer == null)
                    throw new UnexpectedStructureException("No trailer after the cross-reference table.");

                PdfNumberImpl xrefStm = trailer["XRefStm"] as PdfNumberImpl;
                if (xrefStm != null)
                {
                    PdfDictionaryImpl streamDict;
                    XRefSection hidden = readXRefStream(xrefStm.IntValue, out streamDict);
                    if (hidden != null)
                        section.AddHidden(hidden);
                }

                return section;
            }

            return readXRefStream(offset, out trailer);
        }

        private XRefSection readXRefStream(long offset, out PdfDictionaryImpl dictionary)
        {
            dictionary = null;
            PdfStreamImpl stream = ObjectBuilder.CreateObject(m_parser, offset, null) as PdfStreamImpl;
            if (stream == null || !hasType(stream, "XRef"))
                return null;

            dictionary = stream;
            byte[] data = StreamUtils.ToArray(stream.GetDecodedStream(this));
            m_decoders.Remove(stream.ID);
            return XRefSection.ParseStream(this, stream, data);
        }

        /// <summary>
        /// Builds the document trailer from the trailers of the sections, newest first: each key
        /// comes from the newest trailer that has it.
        /// </summary>
        private static PdfDictionaryImpl mergeTrailers(List<PdfDictionaryImpl> trailers)
        {
            string[] keys = { "Size", "Root", "Info", "ID", "Encrypt" };
            var result = new PdfDictionaryImpl();
            foreach (string key in keys)
            {
                foreach (PdfDictionaryImpl trailer in trailers)
                {
                    PdfObjectImpl value = trailer[key];
                    if (value != null)
                    {
                        result.Add(key, value);
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Rebuilds the cross-reference data by scanning the whole file.
        /// </summary>
        private void repair()
        {
            m_repaired = true;
            var scanner = new TopDownParser(m_parser);
            XRefSection scanned = scanner.Parse(this);

            // Trailers found in the file, and the dictionaries of cross-reference streams, newest
            // last in the file first.
            var trailers = new List<PdfDictionaryImpl>();
            for (int i = scanner.Trailers.Count - 1; i >= 0; i--)
                trailers.Add(scanner.Trailers[i]);

            var xrefStreams = new List<PdfDictionaryImpl>();
            var objectStreams = new List<PdfStreamImpl>();
            PdfDictionaryImpl catalog = null;
            m_xref = scanned;
            foreach (int no in scanned.GetUsedNumbers())
            {
                PdfObjectImpl obj;
                if (!m_objects.TryGetValue(no, out obj))
                    obj = ObjectBuilder.CreateObject(m_parser, scanned.GetEntry(no).Offset, null);

                PdfDictionaryImpl dict = obj as PdfDictionaryImpl;
                if (dict == null)
                    continue;

                if (hasType(dict, "XRef"))
                    xrefStreams.Insert(0, dict);
                else if (hasType(dict, "ObjStm") && obj.IsStream)
                    objectStreams.Add((PdfStreamImpl)obj);
                else if (hasType(dict, "Catalog") && dict["Pages"] != null)
                    catalog = dict;
            }

            trailers.AddRange(xrefStreams);
            foreach (PdfStreamImpl objectStream in objectStreams)
            {
                ObjectStreamContents contents = readObjectStream(objectStream);
                if (contents == null)
                    continue;

                for (int i = 0; i < contents.Numbers.Length; i++)
                    m_xref.AddOlder(contents.Numbers[i], XRefEntry.CreateCompressed(objectStream.ID, i));
            }

            m_trailer = mergeTrailers(trailers);
            if (!catalogIsValid())
            {
                // Without a usable trailer, the catalog is looked for among the objects, those
                // in object streams last.
                if (catalog == null)
                    catalog = findCatalogInObjectStreams();

                if (catalog != null)
                    m_trailer.Add("Root", new PdfIndirectReferenceImpl(catalog.ID, catalog.Generation));
            }

            m_trailer.Add("Size", new PdfIntNumberImpl(m_xref.Size));
            m_objectStreams.Clear();
            m_maxObjectNumber = Math.Max(m_maxObjectNumber, m_xref.Size - 1);
            UsesObjectStreams = m_xref.HasCompressedEntries();
        }

        private PdfDictionaryImpl findCatalogInObjectStreams()
        {
            PdfDictionaryImpl catalog = null;
            foreach (int no in m_xref.GetUsedNumbers())
            {
                if (!m_xref.GetEntry(no).Compressed)
                    continue;

                PdfDictionaryImpl dict = GetObject(no) as PdfDictionaryImpl;
                if (dict != null && hasType(dict, "Catalog") && dict["Pages"] != null)
                    catalog = dict;
            }

            return catalog;
        }

        private void clearLoadedObjects()
        {
            m_objects.Clear();
            m_objectStreams.Clear();
            foreach (StreamDecoder decoder in m_decoders.Values)
                disposeStream(decoder.Stream);

            m_decoders.Clear();
        }

        #endregion

        #region Reading objects

        private PdfObjectImpl loadObject(int no, XRefEntry entry)
        {
            try
            {
                if (entry.Compressed)
                    return loadCompressedObject(no, entry);

                Encryptor decryptor = no == m_encryptDictionaryNumber ? null : m_decryptor;
                PdfObjectImpl obj = ObjectBuilder.CreateObject(m_parser, entry.Offset, decryptor);
                if (obj == null || obj.ID != no)
                    return null;

                return obj;
            }
            catch (PdfException e)
            {
                Log.Error(string.Format(CultureInfo.InvariantCulture, "Failed to read object {0}", no), e);
                return null;
            }
        }

        /// <summary>
        /// Reads an object stored in an object stream. Such objects always have generation 0, and
        /// their strings are not encrypted apart from the object stream itself.
        /// </summary>
        private PdfObjectImpl loadCompressedObject(int no, XRefEntry entry)
        {
            ObjectStreamContents contents;
            if (!m_objectStreams.TryGetValue(entry.ObjectStreamNumber, out contents))
            {
                PdfStreamImpl stream = GetObject(entry.ObjectStreamNumber) as PdfStreamImpl;
                contents = stream == null ? null : readObjectStream(stream);
                if (contents == null)
                    return null;

                m_objectStreams[entry.ObjectStreamNumber] = contents;
            }

            int index = entry.IndexInStream;
            if (index < 0 || index >= contents.Numbers.Length || contents.Numbers[index] != no)
                index = Array.IndexOf(contents.Numbers, no);

            if (index < 0)
                return null;

            contents.Parser.Position = contents.First + contents.Offsets[index];
            PdfObjectImpl obj = ObjectBuilder.ReadValue(contents.Parser);
            if (obj == null)
                return null;

            return obj.ToIndirect(no, 0);
        }

        private ObjectStreamContents readObjectStream(PdfStreamImpl stream)
        {
            PdfNumberImpl count = GetNumber(stream["N"]);
            PdfNumberImpl first = GetNumber(stream["First"]);
            if (count == null || first == null)
            {
                OnError(string.Format(CultureInfo.InvariantCulture, "Object stream {0} has no /N or /First.", stream.ID));
                return null;
            }

            byte[] data = StreamUtils.ToArray(stream.GetDecodedStream(this));
            var contents = new ObjectStreamContents();
            contents.Parser = new PdfParserImpl(new MemoryStream(data, false), 0, OnError);
            contents.Parser.IgnoreComments = true;
            contents.First = first.IntValue;
            contents.Numbers = new int[count.IntValue];
            contents.Offsets = new long[count.IntValue];
            for (int i = 0; i < contents.Numbers.Length; i++)
            {
                PdfObjectImpl number = contents.Parser.GetNextObject(true);
                PdfObjectImpl offset = contents.Parser.GetNextObject(true);
                if (number == null || offset == null || !number.IsInteger || !offset.IsInteger)
                {
                    OnError(string.Format(CultureInfo.InvariantCulture, "Object stream {0} has a damaged header.", stream.ID));
                    Array.Resize(ref contents.Numbers, i);
                    Array.Resize(ref contents.Offsets, i);
                    break;
                }

                contents.Numbers[i] = (int)((PdfNumberImpl)number).IntValue;
                contents.Offsets[i] = ((PdfNumberImpl)offset).IntValue;
            }

            return contents;
        }

        /// <summary>
        /// Reads the raw bytes of a stream: "stream", an end of line, the data, "endstream".
        /// </summary>
        private byte[] readStreamData(long streamOffset, int length)
        {
            m_parser.Position = streamOffset;
            m_parser.SkipWhitespaces();
            PdfObjectImpl keyword = m_parser.ParseUnknown();
            if (!StringBytes.ByteEquals(keyword, StringBytes.Stream))
            {
                OnError("The stream keyword is missing.");
                return null;
            }

            if (m_parser.Position + 1 < m_stream.Length)
                m_parser.SkipEolMarkerAfterStream();

            long start = m_parser.Position;
            if (length < 0 || start + length > m_stream.Length || !endstreamFollows(start + length))
            {
                long found = m_parser.FindEndstream(start, m_stream.Length - start);
                if (found < 0)
                {
                    OnError("The endstream keyword is missing.");
                    length = (int)Math.Max(Math.Min(length, m_stream.Length - start), 0);
                }
                else
                {
                    length = (int)found;
                    // The end of line before "endstream" is not part of the data.
                    m_stream.Position = start + length - 1;
                    if (length > 0 && m_stream.ReadByte() == PdfParserImpl.LineFeed)
                        length--;

                    m_stream.Position = start + length - 1;
                    if (length > 0 && m_stream.ReadByte() == PdfParserImpl.CarriageReturn)
                        length--;
                }
            }

            byte[] data = new byte[length];
            m_stream.Position = start;
            m_stream.ReadFully(data);
            return data;
        }

        private bool endstreamFollows(long position)
        {
            m_parser.Position = position;
            m_parser.SkipWhitespaces();
            if (m_parser.Position >= m_stream.Length)
                return false;

            return StringBytes.ByteEquals(m_parser.ParseUnknown(), StringBytes.EndStream);
        }

        #endregion

        #region Private methods

        private bool catalogIsValid()
        {
            PdfDictionaryImpl root = GetDictionary(m_trailer["Root"]);
            return root != null && root["Pages"] != null;
        }

        private byte[] getFirstId()
        {
            PdfArrayImpl ids = GetArray(m_trailer["ID"]);
            if (ids == null || ids.Count == 0)
                return new byte[0];

            PdfStringImpl first = GetString(ids[0]);
            return first == null ? new byte[0] : first.GetBytes();
        }

        private bool hasType(PdfDictionaryImpl dict, string type)
        {
            PdfNameImpl name = dict["Type"] as PdfNameImpl;
            return name != null && name.Value == type;
        }

        private void collectPages(PdfDictionaryImpl node, List<PdfDictionaryImpl> pages,
            HashSet<PdfDictionaryImpl> visited, int depth)
        {
            if (node == null || depth > DocumentCatalog.MaxTreeDepth || !visited.Add(node))
                return;

            PdfArrayImpl kids = GetArray(node["Kids"]);
            if (kids == null)
            {
                if (hasType(node, "Page") || node["Type"] == null)
                    pages.Add(node);

                return;
            }

            foreach (PdfObjectImpl kid in kids)
                collectPages(GetDictionary(kid), pages, visited, depth + 1);
        }

        /// <summary>
        /// The parsed header of an object stream: object numbers and their offsets from /First.
        /// </summary>
        private sealed class ObjectStreamContents
        {
            public PdfParserImpl Parser;
            public long First;
            public int[] Numbers;
            public long[] Offsets;
        }

        #endregion
    }
}
