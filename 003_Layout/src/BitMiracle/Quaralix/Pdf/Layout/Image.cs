using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// An image.
/// </summary>
/// <seealso cref="Document.Image(System.IO.FileInfo)"/>
/// <seealso cref="Document.Image(System.IO.Stream)"/>
public sealed class Image
{
    /// <summary>
    /// Layout code reads the raw image through this field when it draws the image.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:Fields should be private", Justification = "Performance.")]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal readonly PdfImage ImageData;

    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal Image(PdfImage rawImage)
    {
        ImageData = rawImage;
    }

    /// <summary>
    /// Gets the height of this image in pixels.
    /// </summary>
    public int Height => ImageData.Height;

    /// <summary>
    /// Gets the width of this image in pixels.
    /// </summary>
    public int Width => ImageData.Width;
}
