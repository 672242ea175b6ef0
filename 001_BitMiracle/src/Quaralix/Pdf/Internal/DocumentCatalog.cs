using System;
using System.Collections.Generic;
using System.Globalization;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    /// <summary>
    /// The document catalog (the trailer's Root) and the page tree under its Pages entry. Parse
    /// collects the leaf pages of the tree in document order; pages added later are appended to
    /// the root node of the tree.
    /// </summary>
    internal partial class DocumentCatalog
    {
        /// <summary>
        /// Deeper page trees, and Parent chains longer than this, are taken to be cycles.
        /// </summary>
        public const int MaxTreeDepth = 256;

        private readonly IDocument m_document;
        private readonly ICore m_provider;
        private readonly PdfDictionaryImpl m_dictionary;
        private readonly List<PageImpl> m_pages = new List<PageImpl>();

        /// <summary>
        /// Wraps an existing catalog dictionary. The provider is the store the dictionary lives in;
        /// it is passed separately because the document may not reach its store yet while the
        /// store itself is being built.
        /// </summary>
        public DocumentCatalog(IDocument document, ICore provider, PdfDictionaryImpl dictionary)
        {
            if (dictionary == null)
                throw new ArgumentNullException("dictionary");

            m_document = document;
            m_provider = provider;
            m_dictionary = dictionary;
        }

        public PdfDictionaryImpl Dictionary
        {
            get { return m_dictionary; }
        }

        /// <summary>
        /// The pages in document order.
        /// </summary>
        public List<PageImpl> Pages
        {
            get { return m_pages; }
        }

        /// <summary>
        /// Creates and registers a catalog with an empty page tree.
        /// </summary>
        public static DocumentCatalog Create(IDocument document, ICore provider)
        {
            PdfDictionaryImpl pages = new PdfDictionaryImpl();
            pages.Add("Type", PdfNameImpl.CreateFromRawValue("Pages"));
            pages.Add("Kids", new PdfArrayImpl());
            pages.Add("Count", new PdfIntNumberImpl(0));
            provider.Register(pages);

            PdfDictionaryImpl catalog = new PdfDictionaryImpl();
            catalog.Add("Type", PdfNameImpl.CreateFromRawValue("Catalog"));
            catalog.Add("Pages", pages);
            provider.Register(catalog);

            return new DocumentCatalog(document, provider, catalog);
        }

        /// <summary>
        /// Collects the pages of the page tree. Kids that are not dictionaries, nodes met a second
        /// time and subtrees deeper than MaxTreeDepth are reported through OnError and skipped.
        /// </summary>
        public void Parse()
        {
            m_pages.Clear();

            PdfDictionaryImpl root = getRoot();
            if (root == null)
            {
                reportProblem("The document catalog has no page tree.");
                return;
            }

            HashSet<int> visited = new HashSet<int>();
            collectPages(root, visited, 0);
        }

        /// <summary>
        /// Appends a new page of the given size at the end of the document. The page is a kid of
        /// the root node of the page tree.
        /// </summary>
        public PageImpl AddPage(double width, double height)
        {
            PdfDictionaryImpl root = getRoot();
            if (root == null)
            {
                root = new PdfDictionaryImpl();
                root.Add("Type", PdfNameImpl.CreateFromRawValue("Pages"));
                root.Add("Count", new PdfIntNumberImpl(0));
                m_provider.Register(root);
                m_dictionary.Add("Pages", root);
            }
            else if (!root.Indirect)
            {
                // Pages refer to their parent, so the node must be an indirect object.
                m_provider.Register(root);
                m_dictionary.Add("Pages", root);
            }

            PdfArrayImpl kids = m_provider.GetArray(root["Kids"]);
            if (kids == null)
            {
                kids = new PdfArrayImpl();
                root.Add("Kids", kids);
            }

            PdfDictionaryImpl pageDict = new PdfDictionaryImpl();
            pageDict.Add("Type", PdfNameImpl.CreateFromRawValue("Page"));
            pageDict.Add("Parent", root);
            pageDict.Add("MediaBox", PdfArrayImpl.FromBox(new PdfBox(0, height, width, 0)));
            pageDict.Add("Resources", new PdfDictionaryImpl());
            m_provider.Register(pageDict);

            kids.Add(pageDict);
            root.Add("Count", new PdfIntNumberImpl(m_pages.Count + 1));

            // The new page must not take a crop or a rotation from the root of the tree.
            PageImpl page = new PageImpl(m_document, pageDict);
            if (page.GetInheritable("CropBox") != null)
                page.CropBox = page.MediaBox;

            if (page.GetInheritable("Rotate") != null)
                page.Rotation = PdfRotation.None;

            m_pages.Add(page);
            return page;
        }

        /// <summary>
        /// Appends the pages of another catalog, whose objects are already in this document, after
        /// the pages of this one.
        /// </summary>
        public void AppendCatalog(PdfDictionaryImpl otherCatalog)
        {
            if (otherCatalog == null)
                throw new ArgumentNullException("otherCatalog");

            DocumentCatalog other = new DocumentCatalog(m_document, m_provider, otherCatalog);
            other.Parse();

            PdfDictionaryImpl root = getRoot();
            PdfArrayImpl kids = root != null ? m_provider.GetArray(root["Kids"]) : null;
            if (kids == null)
                throw new InvalidOperationException("The document has no page tree.");

            foreach (PageImpl page in other.Pages)
            {
                // Inherited attributes are copied onto the page before it leaves its old tree.
                PdfDictionaryImpl pageDict = page.Dictionary;
                foreach (string key in InheritableKeys)
                {
                    if (pageDict[key] == null)
                    {
                        PdfObjectImpl inherited = page.GetInheritable(key);
                        if (inherited != null)
                            pageDict.Add(key, inherited);
                    }
                }

                pageDict.Add("Parent", root);
                kids.Add(pageDict);

                PageImpl appended = new PageImpl(m_document, pageDict);
                m_pages.Add(appended);
            }

            root.Add("Count", new PdfIntNumberImpl(m_pages.Count));
        }

        /// <summary>
        /// The page attributes a page inherits from the nodes above it.
        /// </summary>
        public static readonly string[] InheritableKeys = { "Resources", "MediaBox", "CropBox", "Rotate" };

        private PdfDictionaryImpl getRoot()
        {
            return m_provider.GetDictionary(m_dictionary["Pages"]);
        }

        private void collectPages(PdfDictionaryImpl node, HashSet<int> visited, int depth)
        {
            if (depth >= MaxTreeDepth)
            {
                reportProblem("The page tree is too deep.");
                return;
            }

            // Nodes are told apart by object number; a direct node can't be met twice except
            // through a loop, which the depth limit stops.
            if (node.Indirect && !visited.Add(node.ID))
            {
                reportProblem(string.Format(CultureInfo.InvariantCulture,
                    "The page tree node {0} is used more than once.", node.GetIdString()));
                return;
            }

            PdfNameImpl type = m_provider.GetName(node["Type"]);
            string typeName = type != null ? type.Value : null;
            PdfArrayImpl kids = m_provider.GetArray(node["Kids"]);
            if (typeName == "Page" || (typeName != "Pages" && kids == null))
            {
                // A leaf. A node without Kids and without a Type is taken for a page as well.
                m_pages.Add(new PageImpl(m_document, node));
                return;
            }

            if (kids == null)
                return;

            for (int i = 0; i < kids.Count; ++i)
            {
                PdfDictionaryImpl kid = m_provider.GetDictionary(kids[i]);
                if (kid == null)
                {
                    reportProblem(string.Format(CultureInfo.InvariantCulture,
                        "Item {0} of the Kids of page tree node {1} is not a dictionary.", i, node.GetIdString()));
                    continue;
                }

                collectPages(kid, visited, depth + 1);
            }
        }

        private void reportProblem(string message)
        {
            m_provider.OnError(message);
        }
    }
}
