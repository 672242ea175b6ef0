using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// Root element of a document created with a layout API.
/// </summary>
public sealed class Document
{
    /// <summary>
    /// Internal wrappers and layout code reach the document state through this field; the public
    /// API exposes only the facade methods below.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:Fields should be private", Justification = "Performance.")]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal readonly DocumentContext DocumentModel;

    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal Document(DocumentContext document)
    {
        DocumentModel = document;
    }

    /// <summary>
    /// Creates a named text style using specified font.
    /// </summary>
    /// <param name="font">The font to use.</param>
    /// <param name="embedMode">The embed mode for the font.</param>
    /// <returns>A named text style.</returns>
    public TextStyle TextStyleWithFont(SystemFont font, FontEmbedMode? embedMode = null)
    {
        Guard.NotNull(font, nameof(font));
        // Only the font name is passed on, so the SystemFont instance itself is not kept by the
        // document.
        var result = DocumentModel.AddFont(font.Name, embedMode);
        // A new TextStyleModel is built on every call, so two calls with the same font give two
        // distinct TextStyle objects.
        return new TextStyleModel(result).LayoutStyle;
    }

    /// <summary>
    /// Creates a named text style using specified font file.
    /// </summary>
    /// <param name="file">The font file to use.</param>
    /// <param name="embedMode">The embed mode for the font.</param>
    /// <returns>A named text style.</returns>
    public TextStyle TextStyleWithFont(FileInfo file, FontEmbedMode? embedMode = null)
    {
        Guard.NotNull(file, nameof(file));
        // The font is registered on the document before the style is returned, so the style can
        // only be used with this document.
        var result = DocumentModel.AddFontFromFile(file, embedMode);
        return new TextStyleModel(result).LayoutStyle;
    }

    /// <summary>
    /// Creates a named text style using a font from specified stream.
    /// </summary>
    /// <param name="stream">The stream that contains the font.</param>
    /// <param name="embedMode">The embed mode for the font.</param>
    /// <returns>A named text style.</returns>
    public TextStyle TextStyleWithFont(Stream stream, FontEmbedMode? embedMode = null)
    {
        Guard.NotNull(stream, nameof(stream));
        // The stream is handed to the document model; the caller should not dispose it before the
        // document has read it.
        var result = DocumentModel.AddFontFromStream(stream, embedMode);
        return new TextStyleModel(result).LayoutStyle;
    }

    /// <summary>
    /// Creates an image from specified file path.
    /// </summary>
    /// <param name="file">The image file.</param>
    /// <returns>An image instance that could be rendered with <see cref="LayoutContainer.Image(Image, ImageContentMode)"/>.</returns>
    /// <seealso cref="LayoutContainer.Image(Image, ImageContentMode)"/>
    public Image Image(FileInfo file)
    {
        Guard.NotNull(file, nameof(file));
        // Registration happens now, so a file that cannot be read should fail here rather than
        // during layout.
        var result = DocumentModel.AddImageFromFile(file);
        return new Image(result);
    }

    /// <summary>
    /// Creates an image from the specified stream.
    /// </summary>
    /// <param name="stream">A stream that contains image.</param>
    /// <returns>An image instance that could be rendered with <see cref="LayoutContainer.Image(Image, ImageContentMode)"/>.</returns>
    /// <seealso cref="LayoutContainer.Image(Image, ImageContentMode)"/>
    public Image Image(Stream stream)
    {
        Guard.NotNull(stream, nameof(stream));
        // The stream is handed to the document model; keep it open for as long as that model may
        // still read it.
        var result = DocumentModel.AddImageFromStream(stream);
        return new Image(result);
    }

    /// <summary>
    /// Sets the document typography.
    /// </summary>
    /// <param name="typography">A typography.</param>
    /// <returns>This <see cref="Document"/> object.</returns>
    public Document Typography(Typography typography)
    {
        Guard.NotNull(typography, nameof(typography));
        // This replaces the whole root typography, so changes made earlier through the handler
        // overload are lost.
        DocumentModel.Decorations = typography.Typo;
        return this;
    }

    /// <summary>
    /// Customizes the document typography.
    /// </summary>
    /// <param name="handler">A handler.</param>
    /// <returns>This <see cref="Document"/> object.</returns>
    public Document Typography(Action<Typography> handler)
    {
        Guard.NotNull(handler, nameof(handler));
        // This changes the current root typography in place rather than replacing it, so it builds
        // on any earlier settings.
        handler.Invoke(DocumentModel.Decorations.RawTypography);
        return this;
    }

    /// <summary>
    /// Creates document pages.
    /// </summary>
    /// <param name="handler">A layout handler.</param>
    /// <returns>This <see cref="Document"/> object.</returns>
    public Document Pages(Action<PageLayout> handler)
    {
        Guard.NotNull(handler, nameof(handler));
        // The handler runs through the document model, which builds the page layout from it.
        DocumentModel.AddPage(handler);
        return this;
    }
}
