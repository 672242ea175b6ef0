using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// A container of layers.
/// </summary>
public sealed class LayerContainer
{
    /// <summary>
    /// Layer creation is handed to this set; this class only wraps it.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:Fields should be private", Justification = "Performance.")]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal readonly LayerSet layerRoot;

    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal LayerContainer(LayerSet element)
    {
        layerRoot = element;
    }

    /// <summary>
    /// Creates an additional layer.
    /// </summary>
    /// <returns>A layer.</returns>
    public LayoutContainer Layer()
    {
        // Each call adds a new additional layer and returns that layer's container.
        return layerRoot.CreateLayer().Container;
    }

    /// <summary>
    /// The primary, logical layer which must be present.
    /// </summary>
    /// <returns>A layer.</returns>
    public LayoutContainer PrimaryLayer()
    {
        // The remarks above say a primary layer must be present; repeat calls are passed to the
        // layer set unchanged.
        return layerRoot.CreatePrimaryLayer().Container;
    }
}
