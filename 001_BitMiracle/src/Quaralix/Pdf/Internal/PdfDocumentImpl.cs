/*
 * Wraps one PdfFileImpl, which is either created with a single empty page or parsed from a
 * caller's stream, and exposes it through the document interface. Saving first copies the given
 * options into the document's own SaveOptionsImpl and applies any encryption handler. It then runs
 * the partial steps that write canvas content and font objects, updates the document information,
 * and writes the file plain or linearized. The font manager and colour-space factory are created
 * on first use and kept for the document's lifetime. Every ICore member forwards to the file's
 * object provider, which is read again on each call.
 */
using System;
using System.Collections.Generic;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Actions;
using BitMiracle.Quaralix.Pdf.Internal.Annotations;
using BitMiracle.Quaralix.Pdf.Internal.Colors;
using BitMiracle.Quaralix.Pdf.Internal.Core;
using BitMiracle.Quaralix.Pdf.Internal.Encodings;
using BitMiracle.Quaralix.Pdf.Internal.Fonts;
using BitMiracle.Quaralix.Pdf.Internal.Images;
using BitMiracle.Quaralix.Pdf.Internal.Layers;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Pdf.PublicToInternal;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    /// <summary>
    /// The document behind PdfDocument: its file (objects, catalog, pages, info) and save options.
    /// The ICore members hand on to the file's object provider.
    /// </summary>
    internal partial class PdfDocumentImpl : IDocument
    {
        /// <summary>
        /// Written as the Producer of the document information when saving updates it.
        /// </summary>
        public const string ProducerName = "Quaralix.Pdf";

        /// <summary>
        /// Assigned by each constructor after initialize has run; Dispose still checks it for null
        /// before disposing it.
        /// </summary>
        internal PdfFileImpl m_file;

        /// <summary>
        /// A fresh GUID in "N" format (32 hex digits, no hyphens) for each instance; it is not read
        /// from or written to the file.
        /// </summary>
        private readonly string m_id = Guid.NewGuid().ToString("N");
        private SaveOptionsImpl m_saveOptions;
        private PdfConfigurationOptions m_configuration;
        private PublicMapper<PdfDocument> m_publicMapper;
        /// <summary>
        /// Created by GetFontsManager on first use; GetEncodingsManager also goes through it.
        /// </summary>
        private FontsManager m_fontsManager;
        /// <summary>
        /// Created by the ColorSpaceFactory property on first use.
        /// </summary>
        private ColorSpaceFactory m_colorSpaceFactory;
        /// <summary>
        /// Makes Dispose do its work only once.
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// Creates a new document with one empty page of the default size.
        /// </summary>
        public PdfDocumentImpl(PdfConfigurationOptions configuration)
        {
            // initialize must come first: it sets m_configuration, with defaults when the argument
            // is null, and the next line reads its StreamProvider.
            initialize(configuration);
            m_file = new PdfFileImpl(this, m_configuration.StreamProvider);
            // A new document therefore starts with PageCount equal to 1.
            GetCatalog().AddPage(PageImpl.DefaultWidth, PageImpl.DefaultHeight);
        }

        /// <summary>
        /// Opens the document in the stream, which the document then owns and disposes.
        /// </summary>
        public PdfDocumentImpl(PdfConfigurationOptions configuration, Stream stream, string password)
        {
            // Checked before initialize, so a null stream leaves nothing set up.
            if (stream == null)
                throw new ArgumentNullException("stream");

            initialize(configuration);
            m_file = new PdfFileImpl(this, stream);
            try
            {
                // The password is passed on to the parser, together with the configuration's
                // stream provider.
                m_file.Parse(m_configuration.StreamProvider, password, false);
            }
            catch
            {
                // The caller never receives this object when parsing fails, so nobody else could
                // dispose the file or the stream it owns; the bare throw keeps the original
                // exception and stack trace.
                m_file.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Sets up what the file needs from its owner while it is read or created.
        /// </summary>
        private void initialize(PdfConfigurationOptions configuration)
        {
            m_configuration = configuration ?? PdfConfigurationOptions.Create();
            m_saveOptions = new SaveOptionsImpl(this);
            // The mapper gets a factory delegate, not an instance, so no PdfDocument wrapper is
            // built here.
            m_publicMapper = new PublicMapper<PdfDocument>(delegate()
            {
                return new PdfDocument(this);
            });
        }

        public PdfDocument Public
        {
            get { return m_publicMapper.Public; }
            // Lets an existing PdfDocument be attached as the wrapper instead of one made by the
            // factory.
            set { m_publicMapper.Public = value; }
        }

        public PdfConfigurationOptions Configuration
        {
            get { return m_configuration; }
        }

        public string Id
        {
            get { return m_id; }
        }

        public SaveOptionsImpl SaveOptions
        {
            get { return m_saveOptions; }
        }

        public bool AutoCreateUriActions
        {
            get { return false; }
        }

        public AcroFormImpl AcroForm
        {
            get { return null; }
        }

        public InfoImpl Info
        {
            // Asks the file each time; no copy is kept here.
            get { return m_file.GetInfo(); }
        }

        public AnnotationFactory AnnotationFactory
        {
            get { return null; }
        }

        public ColorSpaceFactory ColorSpaceFactory
        {
            get
            {
                // Made on first use and then reused for every later call.
                if (m_colorSpaceFactory == null)
                    m_colorSpaceFactory = new ColorSpaceFactory(this);

                return m_colorSpaceFactory;
            }
        }

        public int PageCount
        {
            // Counts the catalog's page list, so pages added through AddPage show up here at once.
            get { return GetCatalog().Pages.Count; }
        }

        public DocumentCatalog GetCatalog()
        {
            return m_file.GetCatalog();
        }

        public PageImpl AddPage(double width, double height)
        {
            return GetCatalog().AddPage(width, height);
        }

        /// <summary>
        /// Writes the document to the stream with the save options of the document.
        /// </summary>
        public void Save(Stream stream)
        {
            // Passes the document's own public options, which the other overload then applies back
            // onto m_saveOptions.
            Save(stream, m_saveOptions.Public);
        }

        /// <summary>
        /// Writes the document to the stream. The given options replace those of the document;
        /// with an encryption handler in them the output is encrypted with its passwords.
        /// </summary>
        public void Save(Stream stream, PdfSaveOptions options)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            // Copies the given options into m_saveOptions, so the Linearize check below reflects
            // this call's options.
            options.ApplyTo(m_saveOptions);
            // The handler fills the file's encrypt dictionary before anything is written.
            if (options.EncryptionHandler != null)
                options.EncryptionHandler.ApplyTo(this, m_file.EncryptDictionary);

            // Canvas content streams are written first, then the font objects; both must exist
            // before the file is serialized.
            prepareCanvasesToSave();
            prepareFontsToSave();

            InfoImpl info = Info;
            // Uses local time from DateTime.Now; with UpdateModifiedDate false the existing date
            // is kept.
            if (options.UpdateModifiedDate)
                info.ModificationDate = DateTime.Now;

            if (options.UpdateProducer)
                info.Producer = ProducerName;

            // Read after ApplyTo, so this follows the options passed to this call.
            if (m_saveOptions.Linearize)
                m_file.SaveLinearized(stream);
            else
                m_file.Save(stream);
        }

        /// <summary>
        /// Implemented in the other parts of the class, one writing each canvas's content and one
        /// writing the font objects; a partial method without a body would compile to nothing.
        /// </summary>
        partial void prepareCanvasesToSave();

        partial void prepareFontsToSave();

        public PdfVersion GetOutputFormat()
        {
            return m_file.Version;
        }

        public void EnsureVersionIs(PdfVersion version)
        {
            m_file.EnsureVersionIs(version);
        }

        /// <summary>
        /// Created once and reused, so all fonts added to the document share one manager.
        /// </summary>
        public FontsManager GetFontsManager()
        {
            if (m_fontsManager == null)
                m_fontsManager = new FontsManager(this);

            return m_fontsManager;
        }

        public CharacterEncodingManager GetEncodingsManager()
        {
            return GetFontsManager().EncodingsManager;
        }

        public FontImpl GetUniversalFont()
        {
            throw new NotSupportedException();
        }

        public ControlTextOptions CreateTextOptions()
        {
            throw new NotSupportedException();
        }

        public DocumentViewImpl GetDestinationFor(PdfObjectImpl destinationObject)
        {
            throw new NotSupportedException();
        }

        public DocumentViewImpl CreateView(PageImpl page)
        {
            throw new NotSupportedException();
        }

        public DocumentViewImpl CreateRemoteView(int pageIndex)
        {
            throw new NotSupportedException();
        }

        public void RemoveWidget(WidgetImpl widget)
        {
            throw new NotSupportedException();
        }

        public ImageFramesImpl OpenStreamWithImage(Stream stream)
        {
            return ImageFramesImpl.Open(this, stream);
        }

        public int GetPageIndex(PageImpl page)
        {
            // Returns -1 when the page is not in the catalog's list.
            return GetCatalog().Pages.IndexOf(page);
        }

        public PageImpl GetPage(int index)
        {
            List<PageImpl> pages = GetCatalog().Pages;
            // Valid indexes run from 0 to PageCount - 1; for example, with 3 pages an index of 3
            // throws.
            if (index < 0 || index >= pages.Count)
                throw new ArgumentOutOfRangeException("index");

            return pages[index];
        }

        public List<PdfDictionaryImpl> FindPageObjects()
        {
            return m_file.FindPageObjects();
        }

        public IEnumerable<PdfDictionaryImpl> GetPageDictionaries()
        {
            // An iterator: the catalog's pages are read only when the result is enumerated, not
            // when this method is called.
            foreach (PageImpl page in GetCatalog().Pages)
                yield return page.Dictionary;
        }

        public PageImpl GetPageForDictionary(PdfDictionaryImpl pageDict)
        {
            foreach (PageImpl page in GetCatalog().Pages)
            {
                // Pages are scanned in order with ==; the result is null when no page uses this
                // dictionary.
                if (page.Dictionary == pageDict)
                    return page;
            }

            return null;
        }

        public PdfObjectImpl GetStructureElement(int parentTreeIndex)
        {
            throw new NotSupportedException();
        }

        public void RemoveStructureElement(int parentTreeIndex)
        {
            throw new NotSupportedException();
        }

        public LayersConfiguration GetDefaultLayersConfig()
        {
            throw new NotSupportedException();
        }

        public LayerImpl GetLayerWithName(string name)
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
            // A second call returns at once.
            if (m_disposed)
                return;

            // The flag is set before the file is disposed, so a repeated call returns early even
            // if that disposal throws.
            m_disposed = true;
            if (m_file != null)
                m_file.Dispose();
        }

        private ICore core
        {
            // Read on every access, so each forwarding member below uses the file's current
            // provider.
            get { return m_file.Provider; }
        }

        #region ICore

        public IPdfStreamProvider StreamProvider
        {
            get { return core.StreamProvider; }
        }

        public byte[] GetCopyBuffer()
        {
            return core.GetCopyBuffer();
        }

        public Stream CreateStream(int capacity)
        {
            return core.CreateStream(capacity);
        }

        public Stream CreateStream(byte[] bytes)
        {
            return core.CreateStream(bytes);
        }

        public Stream CreateStream(string fileName)
        {
            return core.CreateStream(fileName);
        }

        public Stream CreateStream(Stream stream)
        {
            return core.CreateStream(stream);
        }

        public bool HasObjectWithNumber(int no)
        {
            return core.HasObjectWithNumber(no);
        }

        public PdfObjectImpl GetObject(int no)
        {
            return core.GetObject(no);
        }

        public void Register(PdfObjectImpl obj)
        {
            core.Register(obj);
        }

        public void UnRegister(PdfObjectImpl obj)
        {
            core.UnRegister(obj);
        }

        public void MarkAsModified(PdfObjectImpl obj)
        {
            core.MarkAsModified(obj);
        }

        public PdfObjectImpl GetDirectObject(PdfObjectImpl obj)
        {
            return core.GetDirectObject(obj);
        }

        public T GetObject<T>(PdfObjectImpl obj) where T : PdfObjectImpl
        {
            return core.GetObject<T>(obj);
        }

        public PdfDictionaryImpl GetIndirectDictionary(PdfObjectImpl obj, string name)
        {
            return core.GetIndirectDictionary(obj, name);
        }

        public PdfDictionaryImpl GetDictionary(PdfObjectImpl obj)
        {
            return core.GetDictionary(obj);
        }

        public PdfDictionaryImpl GetRequiredDictionary(PdfObjectImpl obj)
        {
            return core.GetRequiredDictionary(obj);
        }

        public PdfStreamImpl CreateAndRegisterStream(Stream contents)
        {
            return core.CreateAndRegisterStream(contents);
        }

        public PdfStreamImpl GetStream(PdfObjectImpl obj)
        {
            return core.GetStream(obj);
        }

        public Stream GetStream(int objectNumber, int generation, long streamOffset, int length, bool isMetadata)
        {
            return core.GetStream(objectNumber, generation, streamOffset, length, isMetadata);
        }

        public PdfArrayImpl GetArray(PdfObjectImpl obj)
        {
            return core.GetArray(obj);
        }

        public PdfNumberImpl GetNumber(PdfObjectImpl obj)
        {
            return core.GetNumber(obj);
        }

        public PdfNameImpl GetName(PdfObjectImpl obj)
        {
            return core.GetName(obj);
        }

        public PdfStringImpl GetString(PdfObjectImpl obj)
        {
            return core.GetString(obj);
        }

        public PdfBooleanImpl GetBool(PdfObjectImpl obj)
        {
            return core.GetBool(obj);
        }

        public StreamDecoder GetStreamDecoder(int objNumber)
        {
            return core.GetStreamDecoder(objNumber);
        }

        public void KeepStreamDecoder(int objNumber, StreamDecoder decoder)
        {
            core.KeepStreamDecoder(objNumber, decoder);
        }

        public Stream KeepDecodedStream(Stream decoded)
        {
            return core.KeepDecodedStream(decoded);
        }

        /// <summary>
        /// Problems found in the document while it is read are only logged; reading goes on.
        /// </summary>
        public void OnError(string message)
        {
            // Only logs the message as a warning; no exception is raised, so reading continues.
            Log.Warn(message);
        }

        #endregion

        /// <summary>
        /// One logger shared by all instances.
        /// </summary>
        private static readonly LogWrapper Log = new LogWrapper("PdfDocumentImpl");
    }
}
