/*
 * Linearizer.SaveTo runs four steps that depend on each other in order. collectPages lists the
 * pages and changes the document by pushing inherited attributes down to them. findUsers records
 * which pages and document-level entries reach each object. placeObjects sorts the objects into
 * part lists from those users. write renumbers everything through the context's Mapping and writes
 * each part into its own buffer. The prefix is laid out twice: first with zero values to fix its
 * length, then with real offsets, and it is copied to the output only after every part has been
 * measured.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Core;
using BitMiracle.Quaralix.Pdf.Internal.Encryption;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.Pdf.Internal.Linearization
{
    /// <summary>
    /// Writes a linearized file (PDF 32000-1:2008, Annex F): the linearization dictionary and the
    /// first-page cross-reference section, the catalog with the objects needed to open the
    /// document, the hint stream, the objects of the first page, the objects of each other page,
    /// the objects shared by other pages, the remaining objects, and the main cross-reference
    /// section. All objects are written uncompressed.
    /// </summary>
    internal partial class Linearizer
    {
        /// <summary>
        /// Writes the file header ("%PDF-1.x" and the binary comment).
        /// </summary>
        public delegate void HeaderWriter(Stream stream);

        /// <summary>
        /// Keys of the catalog whose objects are needed to open the document.
        /// </summary>
        private static readonly string[] OpenDocumentKeys =
        {
            "ViewerPreferences", "PageMode", "Threads", "OpenAction", "AcroForm"
        };

        /// <summary>
        /// The linearization dictionary is padded to this length, so that its values can be
        /// filled in after the rest of the file is laid out.
        /// </summary>
        private const int LinearizationDictionaryLength = 200;

        /// <summary>
        /// Holds the objects being saved; it resolves references, registers new objects and
        /// unregisters temporary ones.
        /// </summary>
        private readonly ObjectProvider m_provider;
        /// <summary>
        /// Shared writing state: the output stream, number mapping, duplicates, encryptor and the
        /// list of objects to write. writeParts repoints its Stream several times.
        /// </summary>
        private readonly SaveContext m_context;
        private readonly PdfDictionaryImpl m_trailer;
        private readonly HeaderWriter m_writeHeader;

        /// <summary>
        /// Page dictionaries in document order; index 0 is the first page, and index i gives the
        /// user name "page:i".
        /// </summary>
        private readonly List<PdfDictionaryImpl> m_pages = new List<PdfDictionaryImpl>();
        /// <summary>
        /// Intermediate page tree nodes in pre-order. Their inheritable entries are removed after
        /// collection, and they go first in part 9.
        /// </summary>
        private readonly List<PdfDictionaryImpl> m_pageTreeNodes = new List<PdfDictionaryImpl>();
        /// <summary>
        /// Source numbers of every object to be written: the context's list plus the inherited
        /// values that collectPages made indirect.
        /// </summary>
        private readonly HashSet<int> m_written = new HashSet<int>();

        // Users of each object (by source number), as the hint tables count them.
        private readonly Dictionary<int, HashSet<string>> m_objectUsers = new Dictionary<int, HashSet<string>>();
        /// <summary>
        /// The reverse of m_objectUsers: for each user, the objects it reaches, in the order the
        /// walk found them and each listed once.
        /// </summary>
        private readonly Dictionary<string, List<int>> m_userObjects = new Dictionary<string, List<int>>();

        /// <summary>
        /// Source numbers of the catalog followed by the objects needed to open the document.
        /// </summary>
        private readonly List<int> m_part4 = new List<int>();
        /// <summary>
        /// The first page object, then objects only it uses, then objects it shares with other
        /// users, and the outlines when the document opens with them shown.
        /// </summary>
        private readonly List<int> m_part6 = new List<int>();
        /// <summary>
        /// Each other page object followed by its own objects sorted by number. Pages follow one
        /// another, so m_pageObjectCounts is enough to find each page's slice.
        /// </summary>
        private readonly List<int> m_part7 = new List<int>();
        /// <summary>
        /// Objects used by more than one page other than the first.
        /// </summary>
        private readonly List<int> m_part8 = new List<int>();
        /// <summary>
        /// Page tree nodes, thumbnails, outlines (unless in part 6), other objects, then written
        /// objects that nothing reached.
        /// </summary>
        private readonly List<int> m_part9 = new List<int>();
        /// <summary>
        /// Outline objects with the outline dictionary first. It stays empty when the outline
        /// dictionary did not land in the outlines group.
        /// </summary>
        private readonly List<int> m_outlines = new List<int>();
        /// <summary>
        /// Objects per page for the hint table. Entry 0 is the whole of part 6, including its
        /// shared objects; entry i &gt; 0 is 1 for the page plus its own objects.
        /// </summary>
        private int[] m_pageObjectCounts;

        // Offsets and lengths of the written objects by source number; offsets are those of the
        // file without the hint stream.
        private readonly Dictionary<int, long> m_offsets = new Dictionary<int, long>();
        /// <summary>
        /// Byte length of each written object, used for page lengths and shared group lengths in
        /// the hint tables.
        /// </summary>
        private readonly Dictionary<int, long> m_lengths = new Dictionary<int, long>();

        public Linearizer(ObjectProvider provider, SaveContext context, PdfDictionaryImpl trailer, HeaderWriter writeHeader)
        {
            m_provider = provider;
            m_context = context;
            m_trailer = trailer;
            m_writeHeader = writeHeader;
        }

        /// <summary>
        /// Writes the linearized file. Encryption, if any, was set up when the context was
        /// prepared with <paramref name="encryption"/>.
        /// </summary>
        public void SaveTo(Stream stream, EncryptionDictionary encryption)
        {
            // The finally block unregisters the encryption dictionary whether the save succeeds or
            // throws.
            try
            {
                // Runs first because it changes the page tree and may register new objects that
                // the later steps must see.
                collectPages();
                if (m_pages.Count == 0)
                    throw new PdfException("Can not save a document without pages linearized.");

                // Only objects in m_written are placed into parts, so anything missing here would
                // be left out of the file.
                foreach (int id in m_context.GetObjectsToWrite())
                    m_written.Add(id);

                // Objects made indirect when the inherited attributes were pushed to the pages.
                foreach (PdfDictionaryImpl page in m_pages)
                {
                    // Values that collectPages registered as new indirect objects are not in the
                    // context's list, so their numbers are added here.
                    foreach (string key in DocumentCatalog.InheritableKeys)
                    {
                        PdfObjectImpl value = page[key];
                        if (value != null && value.IsReference)
                            m_written.Add(canonical(value.ID));
                    }
                }

                // findUsers needs m_pages, placeObjects needs the user maps, and write needs the
                // part lists, so this order cannot change.
                findUsers();
                placeObjects();
                write(stream);
            }
            finally
            {
                if (m_context.EncryptDictionary != null)
                    m_provider.UnRegister(m_context.EncryptDictionary);
            }
        }

        /// <summary>
        /// Duplicates maps a duplicate's number to its original. For example, if 12 duplicates 5,
        /// then canonical(12) is 5, so both are counted and placed as one object. Other numbers
        /// pass through unchanged.
        /// </summary>
        private int canonical(int id)
        {
            int original;
            if (m_context.Duplicates.TryGetValue(id, out original))
                return original;

            return id;
        }

        /// <summary>
        /// Returns the number of the object a value refers to (or is), or -1 for a direct value.
        /// </summary>
        private int referencedId(PdfObjectImpl value)
        {
            // Both a reference and an indirect object itself give a number, so walking an object
            // and walking a reference to it count the same object.
            if (value.IsReference || value.Indirect)
                return canonical(value.ID);

            return -1;
        }

        private PdfObjectImpl resolve(PdfObjectImpl value)
        {
            int id = referencedId(value);
            if (id < 0)
                return value;

            // Looks the object up by its canonical number, so a duplicate resolves to the
            // original.
            return m_provider.GetObject(id);
        }

        private static bool isOfType(PdfObjectImpl obj, string type, ICore provider)
        {
            PdfDictionaryImpl dictionary = obj as PdfDictionaryImpl;
            // A stream is excluded even when its dictionary carries a Type entry.
            if (dictionary == null || obj.IsStream)
                return false;

            PdfNameImpl name = provider.GetName(dictionary["Type"]);
            return name != null && name.Value == type;
        }

        #region Pages

        /// <summary>
        /// Lists the pages in document order. The attributes a page inherits from the page tree
        /// are copied to the page and removed from the tree, so that each page holds all it needs.
        /// </summary>
        private void collectPages()
        {
            // Without a catalog or a page tree, m_pages stays empty and SaveTo throws.
            PdfDictionaryImpl catalog = m_provider.GetDictionary(m_trailer["Root"]);
            if (catalog == null)
                return;

            PdfObjectImpl pagesValue = catalog["Pages"];
            PdfDictionaryImpl root = (pagesValue != null) ? m_provider.GetDictionary(pagesValue) : null;
            if (root == null)
                return;

            // Starts with nothing inherited. The visited set stops a node that is reachable twice,
            // or a cycle in the tree, from being handled again.
            collectPages(root, new Dictionary<string, PdfObjectImpl>(), new HashSet<PdfDictionaryImpl>());

            // Removal waits until the whole walk is done, because the values were already captured
            // in forKids and copied into the pages.
            foreach (PdfDictionaryImpl node in m_pageTreeNodes)
            {
                foreach (string key in DocumentCatalog.InheritableKeys)
                    node.RemoveItem(key);
            }
        }

        private void collectPages(PdfDictionaryImpl node, Dictionary<string, PdfObjectImpl> inherited, HashSet<PdfDictionaryImpl> visited)
        {
            // A page reached a second time is not listed again, so each page appears once in
            // m_pages.
            if (!visited.Add(node))
                return;

            PdfArrayImpl kids = m_provider.GetArray(node["Kids"]);
            // A node is treated as a page when it has no Kids array or when its Type is Page, even
            // if it also has Kids.
            if (kids == null || isOfType(node, "Page", m_provider))
            {
                foreach (KeyValuePair<string, PdfObjectImpl> pair in inherited)
                {
                    // A page's own entry wins; an inherited value only fills a gap.
                    if (node[pair.Key] == null)
                        node.Add(pair.Key, pair.Value);
                }

                m_pages.Add(node);
                return;
            }

            m_pageTreeNodes.Add(node);
            // Copied per node, so a nearer ancestor's value overrides a farther one for its own
            // subtree without affecting siblings.
            Dictionary<string, PdfObjectImpl> forKids = new Dictionary<string, PdfObjectImpl>(inherited);
            foreach (string key in DocumentCatalog.InheritableKeys)
            {
                PdfObjectImpl value = node[key];
                if (value == null)
                    continue;

                // A direct value becomes an indirect object that the pages share.
                if (!value.IsReference && !value.Indirect)
                {
                    // The direct value is removed, registered as a new indirect object and added
                    // again. Reading it back gives the kids what the node now holds for the key,
                    // and SaveTo later adds that number to m_written.
                    node.RemoveItem(key);
                    m_provider.Register(value);
                    node.Add(key, value);
                    value = node[key];
                }

                forKids[key] = value;
            }

            // A kid that does not resolve to a dictionary is skipped.
            for (int i = 0; i < kids.Count; i++)
            {
                PdfDictionaryImpl kid = m_provider.GetDictionary(kids[i]);
                if (kid != null)
                    collectPages(kid, forKids, visited);
            }
        }

        #endregion

        #region Users and parts

        /// <summary>
        /// Finds for each object the pages and the document-level entries that use it. A walk
        /// from a page does not go up the page tree (/Parent) nor into other pages; the walk from
        /// a page's /Thumb counts for the thumbnail of that page.
        /// </summary>
        private void findUsers()
        {
            // Page users are named "page:" plus the zero-based index, and the index is passed so
            // that a Thumb walk can name its own user "thumb:" plus the same index.
            for (int i = 0; i < m_pages.Count; i++)
                walk("page:" + i.ToString(CultureInfo.InvariantCulture), m_pages[i], i);

            // Only Info, ID and Encrypt from the trailer are walked, each as the user "trailer:"
            // plus the key.
            foreach (KeyValuePair<string, PdfObjectImpl> pair in trailerEntries())
                walk("trailer:" + pair.Key, pair.Value, -1);

            PdfDictionaryImpl catalog = m_provider.GetDictionary(m_trailer["Root"]);
            // Each catalog entry gets its own user. The Pages walk reaches the tree nodes but
            // stops at page dictionaries, so the nodes end up as "other" objects. The catalog is
            // not null here, because SaveTo already threw when no pages were found.
            foreach (string key in catalog.Keys)
                walk("rootkey:" + key, catalog[key], -1);

            // No walk records the catalog itself, so it is marked "root" here and placed at the
            // head of part 4.
            addUser("root", referencedId(m_trailer["Root"]));
        }

        private IEnumerable<KeyValuePair<string, PdfObjectImpl>> trailerEntries()
        {
            foreach (string key in new string[] { "Info", "ID", "Encrypt" })
            {
                PdfObjectImpl value = m_trailer[key];
                if (value != null)
                    yield return new KeyValuePair<string, PdfObjectImpl>(key, value);
            }
        }

        /// <summary>
        /// Records the pair in both maps. A repeated pair is ignored, so each user lists an object
        /// only once.
        /// </summary>
        private void addUser(string user, int id)
        {
            HashSet<string> users;
            if (!m_objectUsers.TryGetValue(id, out users))
            {
                users = new HashSet<string>();
                m_objectUsers.Add(id, users);
            }

            if (!users.Add(user))
                return;

            List<int> objects;
            if (!m_userObjects.TryGetValue(user, out objects))
            {
                objects = new List<int>();
                m_userObjects.Add(user, objects);
            }

            objects.Add(id);
        }

        /// <summary>
        /// An iterative depth-first walk. The flag is true only for the start, so a page dictionary
        /// is entered and counted only by its own walk. Other pages reached through links are
        /// neither counted nor entered.
        /// </summary>
        private void walk(string user, PdfObjectImpl start, int pageIndex)
        {
            // The visited set is per walk, so an object is counted once per user and reference
            // cycles end.
            HashSet<int> visited = new HashSet<int>();
            Stack<KeyValuePair<PdfObjectImpl, bool>> pending = new Stack<KeyValuePair<PdfObjectImpl, bool>>();
            pending.Push(new KeyValuePair<PdfObjectImpl, bool>(start, true));
            while (pending.Count > 0)
            {
                KeyValuePair<PdfObjectImpl, bool> current = pending.Pop();
                int id = referencedId(current.Key);
                PdfObjectImpl obj = resolve(current.Key);
                // Missing and null objects contribute nothing and are not walked further.
                if (obj == null || obj.IsNull)
                    continue;

                bool isPage = isOfType(obj, "Page", m_provider);
                if (isPage && !current.Value)
                    continue;

                // A direct value has no number, so it is not recorded, but its contents are still
                // walked.
                if (id >= 0)
                {
                    if (!visited.Add(id))
                        continue;

                    addUser(user, id);
                }

                PdfArrayImpl array = obj as PdfArrayImpl;
                if (array != null)
                {
                    // Pushed in reverse so that elements are popped, and so recorded, in array
                    // order.
                    for (int i = array.Count - 1; i >= 0; i--)
                        pending.Push(new KeyValuePair<PdfObjectImpl, bool>(array[i], false));

                    continue;
                }

                PdfDictionaryImpl dictionary = obj as PdfDictionaryImpl;
                if (dictionary == null)
                    continue;

                foreach (string key in dictionary.Keys)
                {
                    PdfObjectImpl value = dictionary[key];
                    if (value == null)
                        continue;

                    // A page's Thumb gets its own walk with a fresh visited set, so thumbnail
                    // objects are counted for "thumb:i" and not for the page. Parent is skipped
                    // only on pages; Parent entries of other dictionaries are followed.
                    if (isPage && key == "Thumb")
                        walk("thumb:" + pageIndex.ToString(CultureInfo.InvariantCulture), value, pageIndex);
                    else if (isPage && key == "Parent")
                        continue;
                    else
                        pending.Push(new KeyValuePair<PdfObjectImpl, bool>(value, false));
                }
            }
        }

        /// <summary>
        /// Sorts the objects into the parts of the file by their users.
        /// </summary>
        private void placeObjects()
        {
            // Every set is a SortedSet, so each group is written in ascending source-number order.
            int rootId = referencedId(m_trailer["Root"]);
            SortedSet<int> openDocument = new SortedSet<int>();
            SortedSet<int> firstPagePrivate = new SortedSet<int>();
            SortedSet<int> firstPageShared = new SortedSet<int>();
            SortedSet<int> otherPagePrivate = new SortedSet<int>();
            SortedSet<int> otherPageShared = new SortedSet<int>();
            SortedSet<int> outlines = new SortedSet<int>();
            SortedSet<int> thumbnails = new SortedSet<int>();
            SortedSet<int> other = new SortedSet<int>();

            foreach (KeyValuePair<int, HashSet<string>> pair in m_objectUsers)
            {
                // Objects reached by a walk but not in m_written are left out of the parts.
                if (!m_written.Contains(pair.Key))
                    continue;

                bool inOpenDocument = false;
                bool inFirstPage = false;
                bool inOutlines = false;
                bool isRoot = false;
                int otherPages = 0;
                int thumbs = 0;
                int others = 0;
                // Substring(8) drops "rootkey:", so for example "rootkey:AcroForm" becomes
                // "AcroForm", which is an open-document key. "trailer:Info" and "trailer:ID" count
                // as others.
                foreach (string user in pair.Value)
                {
                    if (user == "root")
                        isRoot = true;
                    else if (user == "page:0")
                        inFirstPage = true;
                    else if (user.StartsWith("page:", StringComparison.Ordinal))
                        otherPages++;
                    else if (user.StartsWith("thumb:", StringComparison.Ordinal))
                        thumbs++;
                    else if (user == "trailer:Encrypt")
                        inOpenDocument = true;
                    else if (user == "rootkey:Outlines")
                        inOutlines = true;
                    else if (user.StartsWith("rootkey:", StringComparison.Ordinal) &&
                        Array.IndexOf(OpenDocumentKeys, user.Substring(8)) >= 0)
                        inOpenDocument = true;
                    else
                        others++;
                }

                int id = pair.Key;
                // The first match decides the group. For example, users page:0 and page:3 give
                // first-page shared. Page:2 alone gives other-page private. Page:2 with thumb:2
                // gives thumbnails. Page:2 with rootkey:Names gives other.
                if (isRoot)
                    continue;
                else if (inOutlines)
                    outlines.Add(id);
                else if (inOpenDocument)
                    openDocument.Add(id);
                else if (inFirstPage && others == 0 && otherPages == 0 && thumbs == 0)
                    firstPagePrivate.Add(id);
                else if (inFirstPage)
                    firstPageShared.Add(id);
                else if (otherPages == 1 && others == 0 && thumbs == 0)
                    otherPagePrivate.Add(id);
                else if (otherPages > 1)
                    otherPageShared.Add(id);
                else if (thumbs > 0 && others == 0)
                    thumbnails.Add(id);
                else
                    other.Add(id);
            }

            // Part 4: the catalog and the objects needed to open the document.
            m_part4.Add(rootId);
            // The catalog goes first, then the open-document objects in ascending order.
            m_part4.AddRange(openDocument);

            // The outlines: the outline dictionary first. They belong to the first page when the
            // document opens with the outlines shown.
            PdfDictionaryImpl catalog = m_provider.GetDictionary(m_trailer["Root"]);
            PdfObjectImpl outlinesValue = catalog["Outlines"];
            int outlinesId = (outlinesValue != null) ? referencedId(outlinesValue) : -1;
            // Runs only when the outline dictionary itself is in the outlines group. Otherwise
            // m_outlines stays empty, the outline objects go to part 9 through the outlines set,
            // and no outline hint table is written.
            if (outlinesId >= 0 && outlines.Remove(outlinesId))
            {
                m_outlines.Add(outlinesId);
                m_outlines.AddRange(outlines);
                outlines.Clear();
            }

            PdfNameImpl pageMode = m_provider.GetName(catalog["PageMode"]);
            // Only a PageMode of UseOutlines moves the outlines into part 6.
            bool outlinesInFirstPage = pageMode != null && pageMode.Value == "UseOutlines";

            // Part 6: the first page, its own objects, then those it shares with others.
            int firstPageId = referencedId(m_pages[0]);
            // The first page object sits in firstPagePrivate, because its own walk is its only
            // user; it is moved to the head of part 6.
            firstPagePrivate.Remove(firstPageId);
            m_part6.Add(firstPageId);
            m_part6.AddRange(firstPagePrivate);
            m_part6.AddRange(firstPageShared);
            if (outlinesInFirstPage)
                m_part6.AddRange(m_outlines);

            // Part 7: each other page followed by its own objects.
            m_pageObjectCounts = new int[m_pages.Count];
            // The first page's count covers all of part 6, matching the page length computed from
            // all of part 6 in buildHintTables.
            m_pageObjectCounts[0] = m_part6.Count;
            for (int i = 1; i < m_pages.Count; i++)
            {
                int pageId = referencedId(m_pages[i]);
                otherPagePrivate.Remove(pageId);
                m_part7.Add(pageId);
                // Counts the page object itself before its own objects are added.
                m_pageObjectCounts[i] = 1;

                List<int> used;
                // A page with no recorded objects keeps a count of 1.
                if (!m_userObjects.TryGetValue("page:" + i.ToString(CultureInfo.InvariantCulture), out used))
                    continue;

                List<int> own = new List<int>();
                foreach (int id in used)
                {
                    // Remove both claims an object for this page and stops it from being claimed
                    // again. The page's own number was already removed, so it is not added twice.
                    if (otherPagePrivate.Remove(id))
                        own.Add(id);
                }

                own.Sort();
                m_part7.AddRange(own);
                m_pageObjectCounts[i] += own.Count;
            }

            // Part 8: objects shared by other pages.
            m_part8.AddRange(otherPageShared);

            // Part 9: the page tree, thumbnails, outlines (the outline dictionary first) and the
            // rest, then objects that nothing uses.
            List<int> treeNodes = new List<int>();
            // Pulls the tree nodes out of "other" in collection order, so they come before the
            // rest of part 9.
            foreach (PdfDictionaryImpl node in m_pageTreeNodes)
            {
                int id = referencedId(node);
                if (id >= 0 && other.Remove(id))
                    treeNodes.Add(id);
            }

            m_part9.AddRange(treeNodes);
            m_part9.AddRange(thumbnails);

            if (!outlinesInFirstPage)
                m_part9.AddRange(m_outlines);

            m_part9.AddRange(outlines);
            m_part9.AddRange(other);

            HashSet<int> placed = new HashSet<int>(m_part4);
            placed.UnionWith(m_part6);
            placed.UnionWith(m_part7);
            placed.UnionWith(m_part8);
            placed.UnionWith(m_part9);
            // Catches written objects that no walk reached, skipping duplicates and numbers with
            // no object. They are added in the set's enumeration order.
            foreach (int id in m_written)
            {
                if (!placed.Contains(id) && !m_context.Duplicates.ContainsKey(id) && m_provider.GetObject(id) != null)
                    m_part9.Add(id);
            }
        }

        #endregion

        #region Writing

        /// <summary>
        /// Object numbers follow the order in which the two cross-reference sections list them, not
        /// the order of the objects in the file.
        /// </summary>
        private void write(Stream output)
        {
            // Numbers: the main section (parts 7, 8, 9) first, then the linearization dictionary,
            // part 4, the hint stream and part 6, which the first-page section lists.
            Dictionary<int, int> mapping = m_context.Mapping;
            // Mapping is rebuilt from scratch; the context then writes every reference with these
            // new numbers.
            mapping.Clear();
            // For example, 3 objects in parts 7 to 9 take 1 to 3, giving mainCount 4, which counts
            // object 0. The linearization dictionary is then 4, a 2-object part 4 takes 5 and 6,
            // the hint stream is 7, a 2-object part 6 takes 8 and 9, and size is 10.
            int next = 1;
            foreach (List<int> part in new List<int>[] { m_part7, m_part8, m_part9 })
            {
                foreach (int id in part)
                    mapping[id] = next++;
            }

            int mainCount = next;
            int linearizationNumber = next++;
            foreach (int id in m_part4)
                mapping[id] = next++;

            // Registered only so that it has a number for the mapping; the finally block
            // unregisters it.
            PdfStreamImpl hintStream = new PdfStreamImpl();
            m_provider.Register(hintStream);
            int hintNumber = next++;
            mapping[hintStream.ID] = hintNumber;

            foreach (int id in m_part6)
                mapping[id] = next++;

            int size = next;
            // A duplicate gets its original's new number, so references to either one point to the
            // single written object.
            foreach (KeyValuePair<int, int> pair in m_context.Duplicates)
            {
                int number;
                if (mapping.TryGetValue(pair.Value, out number))
                    mapping[pair.Key] = number;
            }

            // From here on, Mapper is MapId, which writePrefix and buildHintTables use to turn
            // source numbers into new ones.
            m_context.Mapper = m_context.MapId;
            // Restored afterwards, because writeParts points the context's Stream at several
            // buffers in turn.
            Stream original = m_context.Stream;
            try
            {
                writeParts(output, hintStream, linearizationNumber, hintNumber, mainCount, size);
            }
            finally
            {
                m_context.Stream = original;
                m_provider.UnRegister(hintStream);
            }
        }

        private void writeParts(Stream output, PdfStreamImpl hintStream, int linearizationNumber, int hintNumber, int mainCount, int size)
        {
            // The prefix: header, linearization dictionary, first-page cross-reference section
            // and trailer. Its length does not depend on the values filled in later.
            int firstSectionCount = size - linearizationNumber;
            MemoryStream prefix = new MemoryStream();
            m_writeHeader(prefix);
            long headerLength = prefix.Length;
            // A first pass with zeros only measures where part 4 starts. The second pass at the
            // end must give the same length, and that is checked.
            writePrefix(prefix, headerLength, linearizationNumber, firstSectionCount, new long[firstSectionCount], 0, 0, 0, 0, 0, 0, 0);
            long prefixLength = prefix.Length;

            // Part 4.
            MemoryStream part4 = new MemoryStream();
            // Part 4 comes before the hint stream, so its recorded offsets are real file offsets.
            writeObjects(part4, m_part4, prefixLength);
            long part4End = prefixLength + part4.Length;

            // Parts 6 to 9 follow the hint stream; their offsets in the hint tables are those of
            // the file without it.
            Stream rest = m_context.IntermediateStream ?? new MemoryStream();
            List<int> afterHint = new List<int>(m_part6);
            afterHint.AddRange(m_part7);
            afterHint.AddRange(m_part8);
            afterHint.AddRange(m_part9);
            // Offsets here are counted as if the hint stream were absent, as the hint tables
            // require. Real file offsets add hintLength.
            writeObjects(rest, afterHint, part4End);
            long restEnd = part4End + rest.Length;

            // The hint stream.
            byte[] hints = buildHintTables(restEnd, hintStream);
            hintStream.SetStream(m_provider, new MemoryStream(hints), Filter.None);
            MemoryStream hint = new MemoryStream();
            m_context.Stream = hint;
            // Written through the context, so the hint stream is wrapped as an object with its
            // mapped number.
            m_context.WriteObject(hintStream);
            long hintLength = hint.Length;

            // The main cross-reference section and trailer.
            long mainXrefOffset = restEnd + hintLength;
            MemoryStream main = new MemoryStream();
            // The main subsection starts at 0 and covers mainCount entries: object 0 plus parts 7,
            // 8 and 9 in numbering order.
            string subsection = string.Format(CultureInfo.InvariantCulture, "xref\n0 {0}", mainCount);
            main.WriteAscii(subsection + "\n");
            // The free entry for object 0.
            main.WriteAscii(XRefEntry.ToString(0, 65535, false));
            foreach (List<int> part in new List<int>[] { m_part7, m_part8, m_part9 })
            {
                foreach (int id in part)
                    main.WriteAscii(XRefEntry.ToString(m_offsets[id] + hintLength, 0, true));
            }

            m_context.Stream = main;
            Encryptor encryptor = m_context.Encryptor;
            // The encryptor is cleared so that the ID strings in the main trailer are written as
            // they are, then restored.
            m_context.Encryptor = null;
            main.WriteAscii(string.Format(CultureInfo.InvariantCulture, "trailer\n<< /Size {0} /ID ", mainCount));
            m_trailer["ID"].Write(m_context);
            main.WriteAscii(" >>\n");
            m_context.Encryptor = encryptor;
            // The final startxref points to the first-page section, which begins right after the
            // header and the 200-byte dictionary.
            ObjectProvider.WriteEndOfFile(main, headerLength + LinearizationDictionaryLength);

            // The first-page section lists the linearization dictionary, part 4, the hint stream
            // and part 6.
            long[] firstOffsets = new long[firstSectionCount];
            int index = 0;
            // The linearization dictionary follows the header directly.
            firstOffsets[index++] = headerLength;
            foreach (int id in m_part4)
                firstOffsets[index++] = m_offsets[id];

            // The hint stream object starts where part 4 ends.
            firstOffsets[index++] = part4End;
            foreach (int id in m_part6)
                firstOffsets[index++] = m_offsets[id] + hintLength;

            long fileLength = mainXrefOffset + main.Length;
            // The end of the first page (/E) is the real offset of the first object after part 6,
            // or the main section when nothing follows part 6.
            long endOfFirstPage = (m_part7.Count + m_part8.Count + m_part9.Count > 0)
                ? m_offsets[firstAfterFirstPage()] + hintLength
                : mainXrefOffset;

            // The second pass rebuilds the prefix with the real values; its length must match the
            // first pass.
            prefix.SetLength(0);
            m_writeHeader(prefix);
            // Gives the hint stream offset and length for /H, the real offset of the first page
            // object, /E, the value for /T, and mainXrefOffset for the trailer.
            writePrefix(prefix, headerLength, linearizationNumber, firstSectionCount, firstOffsets,
                fileLength, part4End, hintLength, m_offsets[m_part6[0]] + hintLength, endOfFirstPage,
                mainXrefOffset + subsection.Length, mainXrefOffset);

            // Every offset above assumed the first-pass length, so a different length would make
            // them all wrong.
            if (prefix.Length != prefixLength)
                throw new InvalidOperationException("The linearization data do not fit in the space reserved for them.");

            // The buffers are copied in file order: prefix, part 4, hint stream, parts 6 to 9, and
            // the main section.
            prefix.Position = 0;
            prefix.CopyTo(output);
            part4.Position = 0;
            part4.CopyTo(output);
            hint.Position = 0;
            hint.CopyTo(output);
            rest.Position = 0;
            rest.CopyTo(output);
            main.Position = 0;
            main.CopyTo(output);
        }

        /// <summary>
        /// Called only when at least one of parts 7, 8 or 9 is non-empty, so one of these returns
        /// is always reached.
        /// </summary>
        private int firstAfterFirstPage()
        {
            if (m_part7.Count > 0)
                return m_part7[0];

            if (m_part8.Count > 0)
                return m_part8[0];

            return m_part9[0];
        }

        private void writePrefix(Stream prefix, long headerLength, int linearizationNumber, int firstSectionCount,
            long[] firstOffsets, long fileLength, long hintOffset, long hintLength, long firstPageOffset,
            long endOfFirstPage, long mainXrefEntriesOffset, long mainXrefOffset)
        {
            // /O is the first page's new number and /N is the page count.
            string dictionary = string.Format(CultureInfo.InvariantCulture,
                "{0} 0 obj\n<< /Linearized 1 /L {1} /H [ {2} {3} ] /O {4} /E {5} /N {6} /T {7} >>\nendobj\n",
                linearizationNumber, fileLength, hintOffset, hintLength, m_context.Mapper(referencedId(m_pages[0])),
                endOfFirstPage, m_pages.Count, mainXrefEntriesOffset);
            // For example, a 150-character dictionary is padded to 199 characters plus a newline,
            // so it always takes exactly 200 bytes.
            if (dictionary.Length > LinearizationDictionaryLength)
                throw new InvalidOperationException("The linearization dictionary is too long.");

            prefix.WriteAscii(dictionary.PadRight(LinearizationDictionaryLength - 1) + "\n");
            // The first-page subsection starts at the linearization dictionary's number.
            prefix.WriteAscii(string.Format(CultureInfo.InvariantCulture, "xref\n{0} {1}\n", linearizationNumber, firstSectionCount));
            foreach (long offset in firstOffsets)
                prefix.WriteAscii(XRefEntry.ToString(offset, 0, true));

            m_context.Stream = prefix;
            // Passes the total object count, linearizationNumber + firstSectionCount, which is 4 +
            // 6 = 10 in the example above.
            m_provider.WriteTrailer(m_context, linearizationNumber + firstSectionCount, mainXrefOffset, true);
            // The first-page trailer's startxref is 0.
            ObjectProvider.WriteEndOfFile(prefix, 0);
        }

        /// <summary>
        /// Writes the objects one after another and records their offsets (counted from
        /// <paramref name="baseOffset"/>) and lengths.
        /// </summary>
        private void writeObjects(Stream stream, List<int> ids, long baseOffset)
        {
            // Start offsets come from stream.Length, so each object is assumed to go at the end of
            // the stream. baseOffset turns a position in the buffer into a file position.
            m_context.Stream = stream;
            foreach (int id in ids)
            {
                PdfObjectImpl obj = m_provider.GetObject(id);
                long start = stream.Length;
                m_context.WriteObject(obj);
                m_offsets[id] = baseOffset + start;
                m_lengths[id] = stream.Length - start;
            }
        }

        /// <summary>
        /// Sums the lengths of count ids starting at index start of the list.
        /// </summary>
        private long lengthOf(List<int> ids, int start, int count)
        {
            long length = 0;
            for (int i = start; i < start + count; i++)
                length += m_lengths[ids[i]];

            return length;
        }

        #endregion

        #region Hint tables

        /// <summary>
        /// Builds the page offset hint table, the shared object hint table and, when the document
        /// has outlines, the outline hint table (PDF 32000-1:2008, F.4). Sets /S and /O of the
        /// hint stream.
        /// </summary>
        private byte[] buildHintTables(long restEnd, PdfStreamImpl hintStream)
        {
            // The shared object table lists part 6, then part 8, one object per group.
            List<int> shared = new List<int>(m_part6);
            // The table lists part 6, then part 8, and an object's position in this list is its
            // shared identifier.
            shared.AddRange(m_part8);
            Dictionary<int, int> sharedIndex = new Dictionary<int, int>();
            for (int i = 0; i < shared.Count; i++)
                sharedIndex[shared[i]] = i;

            int pageCount = m_pages.Count;
            long[] pageLengths = new long[pageCount];
            List<int>[] sharedOfPage = new List<int>[pageCount];
            int pageStart = 0;
            for (int i = 0; i < pageCount; i++)
            {
                sharedOfPage[i] = new List<int>();
                if (i == 0)
                {
                    // The first page's length is all of part 6, and no shared references are
                    // recorded for it.
                    pageLengths[0] = lengthOf(m_part6, 0, m_part6.Count);
                    continue;
                }

                // The pages' slices follow one another in part 7. For example, counts 3 and 2 for
                // pages 1 and 2 cover indices 0 to 2 and 3 to 4.
                pageLengths[i] = lengthOf(m_part7, pageStart, m_pageObjectCounts[i]);
                pageStart += m_pageObjectCounts[i];

                List<int> used;
                if (!m_userObjects.TryGetValue("page:" + i.ToString(CultureInfo.InvariantCulture), out used))
                    continue;

                foreach (int id in used)
                {
                    int index;
                    // An object is listed when it has more than one user and is in the shared
                    // table. Objects in part 7 are not in that table.
                    if (m_objectUsers[id].Count > 1 && sharedIndex.TryGetValue(id, out index))
                        sharedOfPage[i].Add(index);
                }
            }

            BitWriter writer = new BitWriter();

            // Page offset hint table.
            int minObjects = int.MaxValue, maxObjects = 0, maxShared = 0;
            long minLength = long.MaxValue, maxLength = 0;
            for (int i = 0; i < pageCount; i++)
            {
                minObjects = Math.Min(minObjects, m_pageObjectCounts[i]);
                maxObjects = Math.Max(maxObjects, m_pageObjectCounts[i]);
                minLength = Math.Min(minLength, pageLengths[i]);
                maxLength = Math.Max(maxLength, pageLengths[i]);
                maxShared = Math.Max(maxShared, sharedOfPage[i].Count);
            }

            // For example, object counts from 2 to 7 differ by 5, which takes 3 bits.
            int objectBits = bitsNeeded(maxObjects - minObjects);
            int lengthBits = bitsNeeded(maxLength - minLength);
            int sharedCountBits = bitsNeeded(maxShared);
            int sharedIdBits = bitsNeeded(shared.Count);

            // The table header is written item by item, in order, starting with the smallest
            // object count.
            writer.Write(minObjects, 32);
            // The first page object's offset as if the hint stream were absent.
            writer.Write(m_offsets[m_part6[0]], 32);
            writer.Write(objectBits, 16);
            writer.Write(minLength, 32);
            writer.Write(lengthBits, 16);
            // Content stream offsets are left at zero with zero bits.
            writer.Write(0, 32);                // least content stream offset
            writer.Write(0, 16);
            writer.Write(minLength, 32);        // least content stream length
            writer.Write(lengthBits, 16);
            writer.Write(sharedCountBits, 16);
            writer.Write(sharedIdBits, 16);
            writer.Write(0, 16);                // bits of the numerators
            writer.Write(4, 16);                // denominator

            // Each per-page item group is padded to a byte boundary by Flush.
            for (int i = 0; i < pageCount; i++)
                writer.Write(m_pageObjectCounts[i] - minObjects, objectBits);
            writer.Flush();

            for (int i = 0; i < pageCount; i++)
                writer.Write(pageLengths[i] - minLength, lengthBits);
            writer.Flush();

            for (int i = 0; i < pageCount; i++)
                writer.Write(sharedOfPage[i].Count, sharedCountBits);
            writer.Flush();

            for (int i = 0; i < pageCount; i++)
            {
                // Each identifier is an index into the shared list.
                foreach (int index in sharedOfPage[i])
                    writer.Write(index, sharedIdBits);
            }
            writer.Flush();

            // The numerators (0 bits each) and the content stream offsets (0 bits each) take no
            // space; the content stream lengths are the page lengths.
            for (int i = 0; i < pageCount; i++)
                writer.Write(pageLengths[i] - minLength, lengthBits);
            writer.Flush();

            // Shared object hint table.
            hintStream.AddNumber("S", writer.Length);
            long minGroup = long.MaxValue, maxGroup = 0;
            foreach (int id in shared)
            {
                minGroup = Math.Min(minGroup, m_lengths[id]);
                maxGroup = Math.Max(maxGroup, m_lengths[id]);
            }

            int groupBits = bitsNeeded(maxGroup - minGroup);
            bool hasOtherShared = m_part8.Count > 0;
            // The new number and offset of part 8's first object, or zeros when part 8 is empty.
            // Then the count of the first page's entries and the total count.
            writer.Write(hasOtherShared ? m_context.Mapper(m_part8[0]) : 0, 32);
            writer.Write(hasOtherShared ? m_offsets[m_part8[0]] : 0, 32);
            writer.Write(m_part6.Count, 32);
            writer.Write(shared.Count, 32);
            writer.Write(0, 16);                // bits of the object counts: one object per group
            // Group lengths are stored as differences from the smallest length.
            writer.Write(minGroup, 32);
            writer.Write(groupBits, 16);

            foreach (int id in shared)
                writer.Write(m_lengths[id] - minGroup, groupBits);
            writer.Flush();

            foreach (int id in shared)
                writer.Write(0, 1);             // no MD5 signatures
            writer.Flush();

            // Outline hint table.
            if (m_outlines.Count > 0)
            {
                // Taken after the last Flush, so it is the byte offset of the outline table.
                hintStream.AddNumber("O", writer.Length);
                // The outline dictionary's new number and offset, the number of outline objects,
                // and their total length.
                writer.Write(m_context.Mapper(m_outlines[0]), 32);
                writer.Write(m_offsets[m_outlines[0]], 32);
                writer.Write(m_outlines.Count, 32);
                writer.Write(lengthOf(m_outlines, 0, m_outlines.Count), 32);
            }

            return writer.ToArray();
        }

        /// <summary>
        /// For example, 0 needs 0 bits, 1 needs 1, 5 needs 3 and 8 needs 4. A negative value also
        /// gives 0.
        /// </summary>
        private static int bitsNeeded(long value)
        {
            int bits = 0;
            while (value > 0)
            {
                bits++;
                value >>= 1;
            }

            return bits;
        }

        /// <summary>
        /// Writes numbers of any bit width, most significant bit first.
        /// </summary>
        private sealed class BitWriter
        {
            /// <summary>
            /// Holds only complete bytes; bits not yet written wait in m_current.
            /// </summary>
            private readonly MemoryStream m_stream = new MemoryStream();
            /// <summary>
            /// Holds fewer than 8 pending bits, with the newest bit in the lowest position.
            /// </summary>
            private int m_current;
            private int m_bitCount;

            /// <summary>
            /// Counts only complete bytes, so callers call Flush before reading it.
            /// </summary>
            public long Length
            {
                get { return m_stream.Length; }
            }

            /// <summary>
            /// Writes the low bits of value, most significant first. Write(5, 3) appends 1, 0, 1,
            /// and a width of 0 writes nothing.
            /// </summary>
            public void Write(long value, int bits)
            {
                for (int i = bits - 1; i >= 0; i--)
                {
                    m_current = (m_current << 1) | (int)((value >> i) & 1);
                    m_bitCount++;
                    if (m_bitCount == 8)
                    {
                        m_stream.WriteByte((byte)m_current);
                        m_current = 0;
                        m_bitCount = 0;
                    }
                }
            }

            /// <summary>
            /// Pads the last byte with zero bits.
            /// </summary>
            public void Flush()
            {
                // For example, with 3 bits pending, 5 zero bits are added and the byte is written
                // out.
                if (m_bitCount > 0)
                    Write(0, 8 - m_bitCount);
            }

            public byte[] ToArray()
            {
                // The array includes a partly filled last byte, because Flush runs first.
                Flush();
                return m_stream.ToArray();
            }
        }

        #endregion
    }
}
