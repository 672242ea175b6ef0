/*
 * Holds the shared state for building one PDF: the target PdfDocument, a registry of added fonts
 * with their embedding modes, the list of pages, the document-wide typography and a lazily created
 * Document. The font and image helpers go through the PdfDocument and turn a null result into an
 * exception. BuildLayout joins the pages into one root node. Finish applies the recorded font
 * embedding after layout.
 */
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Layout;
using System;
using System.Collections.Generic;
using System.IO;

internal partial class DocumentContext
{
    private readonly FontEmbedRegistry fontRegistry;
    private readonly PdfDocument pdf;
    private List<PageItem> pages;
    private TypographyModel decorations;
    private readonly PdfMissingGlyphMapper missingGlyphMapper;
    /// <summary>
    /// Created on the first read of Document, so every read returns the same instance.
    /// </summary>
    private readonly LazyValue<BitMiracle.Quaralix.Pdf.Layout.Document> document;
    public DocumentContext(PdfDocument pdf, PdfMissingGlyphMapper missingGlyphMapper)
    {
        pages = new List<PageItem>();
        this.pdf = pdf;
        fontRegistry = new FontEmbedRegistry();
        this.missingGlyphMapper = missingGlyphMapper;
        document = new LazyValue<BitMiracle.Quaralix.Pdf.Layout.Document>(new ValueFactory.Create<BitMiracle.Quaralix.Pdf.Layout.Document>(CreateDocument));
        // Set last, since the TypographyModel receives this context.
        Decorations = new TypographyModel(this);
    }
    public BitMiracle.Quaralix.Pdf.Layout.Document Document
    {
        get
        {
            return document.Value;
        }
    }
    public PdfDocument Pdf
    {
        get
        {
            return pdf;
        }
    }
    public List<PageItem> Pages
    {
        get
        {
            return pages;
        }
        set
        {
            pages = value;
        }
    }

    public TypographyModel Decorations
    {
        get
        {
            return decorations;
        }
        set
        {
            decorations = value;
        }
    }

    /// <summary>
    /// Returns the same field as SystemMissingGlyphMapper, the one given to the constructor.
    /// </summary>
    public PdfMissingGlyphMapper MissingGlyphMapper
    {
        get
        {
            return missingGlyphMapper;
        }
    }

    /// <summary>
    /// The mapper for characters no font has a glyph for; the one set for the document.
    /// </summary>
    public PdfMissingGlyphMapper SystemMissingGlyphMapper
    {
        get
        {
            return missingGlyphMapper;
        }
    }

    /// <summary>
    /// Each font is recorded with its embedding mode, passed through unchanged, so Finish can apply
    /// it later. Built-in fonts are recorded with no mode.
    /// </summary>
    public PdfFont AddFont(FontSource source, FontEmbedMode? embedMode)
    {
        PdfFont font = source.CreateFont(Pdf);
        fontRegistry.AddFont(font, embedMode);
        return font;
    }

    public PdfFont AddFontFromStream(Stream stream, FontEmbedMode? embedMode)
    {
        PdfDocument pdfDocument = Pdf;
        PdfFont font = pdfDocument.AddFont(stream);
        // A null from AddFont is reported as an unsupported font, and nothing is registered.
        if (font == null)
            throw new UnsupportedFontException("Unsupported or invalid font.");
        fontRegistry.AddFont(font, embedMode);
        return font;
    }

    public PdfFont AddFontFromFile(FileInfo file, FontEmbedMode? embedMode)
    {
        PdfFont font = Pdf.AddFontFromFile(file.FullName) ?? throw new UnsupportedFontException("Unsupported or invalid font.");
        fontRegistry.AddFont(font, embedMode);
        return font;
    }

    public PdfFont AddBuiltInFont(PdfBuiltInFont builtInFont)
    {
        PdfFont font = Pdf.AddFont(builtInFont);
        fontRegistry.AddFont(font, new FontEmbedMode?());
        return font;
    }

    public PdfImage AddImageFromStream(Stream stream)
    {
        PdfImage pdfImage = Pdf.AddImage(stream) ?? throw new UnsupportedImageException("Unsupported or invalid image.");
        return pdfImage;
    }

    public PdfImage AddImageFromFile(FileInfo file)
    {
        PdfImage pdfImage = Pdf.AddImage(file.FullName) ?? throw new UnsupportedImageException("Unsupported or invalid image.");
        return pdfImage;
    }
    /// <summary>
    /// The handler configures a fresh PageLayout before its Page is appended, so pages keep the
    /// order of the calls.
    /// </summary>
    public void AddPage(Action<PageLayout> handler)
    {
        BitMiracle.Quaralix.Pdf.Layout.PageLayout page = new BitMiracle.Quaralix.Pdf.Layout.PageLayout(this);
        handler(page);
        Pages.Add(page.Page);
    }

    /// <summary>
    /// Throws when AddPage was never called.
    /// </summary>
    public ContainerNode BuildLayout()
    {
        if (Pages.Count == 0)
            throw new BitMiracle.Quaralix.Pdf.Layout.LayoutException("No pages found. Use the Document.Pages to define page layout.");
        ContainerNode root = new ContainerNode(this);
        ScopedExtensions.Configure(root, new Action<ColumnSettings>(FillPages));
        // The document-wide text style is applied first, then orientation starting from the default
        // left-to-right direction at the root.
        ElementBuilder.ApplyStyle(root, Decorations.ToTextStyle());
        ElementBuilder.ApplyOrientation(root, default(LayoutDirection));
        return root;
    }

    /// <summary>
    /// Called after both layout passes, so it covers every font registered by then.
    /// </summary>
    public void Finish()
    {
        this.fontRegistry.ApplyEmbedding();
    }
    private BitMiracle.Quaralix.Pdf.Layout.Document CreateDocument()
    {
        return new BitMiracle.Quaralix.Pdf.Layout.Document(this);
    }
    /// <summary>
    /// Puts an AddDeferred item between consecutive pages and none before the first. Three pages
    /// give page 0, deferred, page 1, deferred, page 2, all in the content slot.
    /// </summary>
    private void FillPages(ColumnSettings settings)
    {
        for (int index = 0; index < this.Pages.Count; ++index)
        {
            if (index > 0)
                LayoutExtensions.AddDeferred(settings.Content());
            ComponentExtensions.AddComponent(settings.Content(), this.Pages[index]);
        }
    }
}
