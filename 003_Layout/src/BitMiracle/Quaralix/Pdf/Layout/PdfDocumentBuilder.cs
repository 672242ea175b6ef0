using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// Generates PDF documents from a layout: the settings of the documents, and the generation into a
/// stream or a file.
/// </summary>
/// <example>
/// <code>
/// PdfDocumentBuilder.Create().Generate("out.pdf", document =&gt;
///     document.Pages(page =&gt; page.Content().Text("Hello")));
/// </code>
/// </example>
public sealed class PdfDocumentBuilder
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly DocumentBuilderHost _host;

    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal PdfDocumentBuilder(DocumentBuilderHost host)
    {
        _host = host;
    }

    /// <summary>
    /// Creates a builder with the default settings.
    /// </summary>
    /// <returns>A new builder.</returns>
    public static PdfDocumentBuilder Create()
    {
        return new DocumentBuilderHost().Builder;
    }

    /// <summary>
    /// Sets a handler that fills the document information (title, author and so on) before the
    /// document is saved.
    /// </summary>
    /// <param name="handler">The handler, or <c>null</c> for none.</param>
    /// <returns>This builder.</returns>
    public PdfDocumentBuilder Info(Action<PdfInfo> handler)
    {
        _host.SetInfoCallback(handler);
        return this;
    }

    /// <summary>
    /// Sets the mapper that replaces characters the fonts have no glyphs for.
    /// </summary>
    /// <param name="mapper">The mapper, or <c>null</c> for none.</param>
    /// <returns>This builder.</returns>
    public PdfDocumentBuilder MissingGlyphMapper(PdfMissingGlyphMapper mapper)
    {
        _host.SetMissingGlyphMapper(mapper);
        return this;
    }

    /// <summary>
    /// Turns the layout debugging on or off. With debugging on, the exception for content that
    /// does not fit tells which elements were measured on the page where it happened.
    /// </summary>
    /// <param name="enable"><c>true</c> to turn debugging on; <c>false</c> otherwise.</param>
    /// <returns>This builder.</returns>
    public PdfDocumentBuilder EnableDebugging(bool enable = true)
    {
        _host.SetOptionBit(enable);
        return this;
    }

    /// <summary>
    /// Sets the PDF version of the documents.
    /// </summary>
    /// <param name="version">The version.</param>
    /// <returns>This builder.</returns>
    public PdfDocumentBuilder Version(PdfVersion version)
    {
        _host.SetVersion(version);
        return this;
    }

    /// <summary>
    /// Sets how the documents are encrypted.
    /// </summary>
    /// <param name="handler">The encryption handler, or <c>null</c> for no encryption.</param>
    /// <returns>This builder.</returns>
    public PdfDocumentBuilder Encryption(PdfEncryptionHandler handler)
    {
        _host.SetEncryption(handler);
        return this;
    }

    /// <summary>
    /// Turns linearization (fast web view) on or off.
    /// </summary>
    /// <param name="linearize"><c>true</c> to linearize the documents; <c>false</c> otherwise.</param>
    /// <returns>This builder.</returns>
    public PdfDocumentBuilder Linearize(bool linearize = true)
    {
        _host.SetLinearize(linearize);
        return this;
    }

    /// <summary>
    /// Turns the use of object streams on or off.
    /// </summary>
    /// <param name="useObjectStreams"><c>true</c> to put objects in object streams; <c>false</c> otherwise.</param>
    /// <returns>This builder.</returns>
    public PdfDocumentBuilder UseObjectStreams(bool useObjectStreams = true)
    {
        _host.SetObjectStreams(useObjectStreams);
        return this;
    }

    /// <summary>
    /// Sets the provider of the memory streams the documents use. The provider set before is
    /// disposed.
    /// </summary>
    /// <param name="provider">The stream provider.</param>
    /// <returns>This builder.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="provider"/> is <c>null</c>.</exception>
    public PdfDocumentBuilder StreamProvider(IPdfStreamProvider provider)
    {
        Guard.NotNull(provider, nameof(provider));
        _host.SetStreamProvider(provider);
        return this;
    }

    /// <summary>
    /// Sets the loader of system fonts.
    /// </summary>
    /// <param name="loader">The font loader, or <c>null</c> for the default one.</param>
    /// <returns>This builder.</returns>
    public PdfDocumentBuilder FontLoader(IFontLoader loader)
    {
        _host.SetFontLoader(loader);
        return this;
    }

    /// <summary>
    /// Generates a document into a stream.
    /// </summary>
    /// <param name="stream">The stream; it must support writing and seeking.</param>
    /// <param name="handler">The handler that describes the document.</param>
    /// <exception cref="ArgumentNullException"><paramref name="stream"/> or <paramref name="handler"/> is <c>null</c>.</exception>
    /// <exception cref="ArgumentException"><paramref name="stream"/> can not write or seek.</exception>
    /// <exception cref="LayoutException">Some content does not fit the space it is given.</exception>
    public void Generate(Stream stream, Action<Document> handler)
    {
        Guard.NotNull(stream, nameof(stream));
        Guard.NotNull(handler, nameof(handler));
        _host.Process(stream, handler);
    }

    /// <summary>
    /// Generates a document into a file, replacing a file that exists.
    /// </summary>
    /// <param name="fileName">The file name.</param>
    /// <param name="handler">The handler that describes the document.</param>
    /// <exception cref="ArgumentNullException"><paramref name="fileName"/> or <paramref name="handler"/> is <c>null</c>.</exception>
    /// <exception cref="LayoutException">Some content does not fit the space it is given.</exception>
    public void Generate(string fileName, Action<Document> handler)
    {
        Guard.NotNull(fileName, nameof(fileName));
        Guard.NotNull(handler, nameof(handler));
        using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite))
            _host.Process(stream, handler);
    }
}
