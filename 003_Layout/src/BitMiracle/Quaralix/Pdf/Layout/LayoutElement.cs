using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// Represents a layout element.
/// </summary>
/// <seealso cref="LayoutContainer.Element(LayoutElement)"/>
public sealed class LayoutElement
{
    /// <summary>
    /// Containers attach this core node when Element is called.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:Fields should be private", Justification = "Performance.")]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal readonly ElementCore LayoutCore;

    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal LayoutElement(ElementCore element)
    {
        LayoutCore = element;
    }

    /// <summary>
    /// Tries fitting this element into a box with a specified size.
    /// </summary>
    /// <param name="size">The size.</param>
    /// <param name="actualSize">The actual size which the element could use.</param>
    /// <returns>
    /// <c>true</c> if the specified size is large enough to transcribe an element into; otherwise, <c>false</c>.
    /// </returns>
    public bool TryFit(PdfSize size, out PdfSize actualSize)
    {
        // This only measures the element; actualSize reports the space it would use, even when the
        // result is false.
        return LayoutCore.TryFit(size, out actualSize);
    }
}
