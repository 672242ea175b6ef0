/*
 * Collects the document settings, the PDF save options, an info callback and a configuration
 * holding the stream provider and font loader, and hands all of them to ElementBuilder.Render in
 * Process. The setters only store values, so they take effect only when called before Process. The
 * builder is created on first access to Builder and wraps this host; the setter can replace it.
 */
using System;
using System.IO;
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Layout;

partial class DocumentBuilderHost
{
    private readonly DocumentSettings settings = new DocumentSettings();
    /// <summary>
    /// Saving leaves the modified date and the producer entry unchanged unless these options are
    /// changed.
    /// </summary>
    private readonly PdfSaveOptions saveOptions = new PdfSaveOptions { UpdateModifiedDate = false, UpdateProducer = false };
    private Action<PdfInfo> infoCallback;
    private PdfConfigurationOptions configuration = PdfConfigurationOptions.Create();
    private readonly LazyValue<PdfDocumentBuilder> lazyBuilder;

    public DocumentBuilderHost()
    {
        lazyBuilder = new LazyValue<PdfDocumentBuilder>(CreateBuilder);
    }

    public PdfDocumentBuilder Builder
    {
        get { return lazyBuilder.Value; }
        set { lazyBuilder.Value = value; }
    }

    public void SetInfoCallback(Action<PdfInfo> infoHandler)
    {
        infoCallback = infoHandler;
    }

    public void SetMissingGlyphMapper(PdfMissingGlyphMapper missingGlyphMapper)
    {
        settings.MissingGlyphMapper = missingGlyphMapper;
    }

    public void SetOptionBit(bool value)
    {
        settings.IsDebugEnabled = value;
    }

    public void SetVersion(PdfVersion version)
    {
        saveOptions.Version = version;
    }

    public void SetEncryption(PdfEncryptionHandler handler)
    {
        saveOptions.EncryptionHandler = handler;
    }

    public void SetLinearize(bool linearize)
    {
        saveOptions.Linearize = linearize;
    }

    public void SetObjectStreams(bool useObjectStreams)
    {
        saveOptions.UseObjectStreams = useObjectStreams;
    }

    public void SetStreamProvider(IPdfStreamProvider streamProvider)
    {
        var oldProvider = configuration.StreamProvider;
        // Passing the provider already in use returns early, so it is not disposed while still
        // active.
        if (oldProvider == streamProvider)
            return;

        // A new configuration is built for the new provider, so the current font loader is carried
        // over by hand.
        var fontLoader = configuration.FontLoader;
        configuration = PdfConfigurationOptions.CreateWithStreamProvider(streamProvider);
        configuration.FontLoader = fontLoader;

        // The old provider is disposed only after the new configuration is in place.
        oldProvider.Dispose();
    }

    public void SetFontLoader(IFontLoader fontLoader)
    {
        configuration.FontLoader = fontLoader;
    }

    public void Process(Stream stream, Action<Document> documentHandler)
    {
        ElementBuilder.Render(stream, documentHandler, infoCallback, configuration, saveOptions, settings);
    }

    private PdfDocumentBuilder CreateBuilder()
    {
        return new PdfDocumentBuilder(this);
    }
}
