/*
 * Layers are kept in the order they are created. Measure reports only the primary layer's result.
 * Draw goes through all layers in order and skips other layers that need more space.
 */
using System;
using System.Collections.Generic;
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// Layers drawn one over another in the order they were added. The primary layer sets the size and
/// paging; the other layers are drawn over the same space on every page.
/// </summary>
internal sealed class LayerSet : LayoutNode
{
    private readonly DocumentContext context;
    private readonly List<ContainerNode> layers = new List<ContainerNode>();
    private readonly LazyValue<LayerContainer> raw;
    private ContainerNode primary;
    /// <summary>
    /// Counted so the caller can require exactly one primary layer. A second primary call replaces
    /// primary, but both layers stay in the list.
    /// </summary>
    private int primaryCount;

    public LayerSet(DocumentContext context)
    {
        this.context = context;
        raw = new LazyValue<LayerContainer>(CreateRaw);
    }

    public LayerContainer Raw => raw.Value;

    public int PrimaryCount => primaryCount;

    public ILayoutContainer CreateLayer()
    {
        ContainerNode layer = new ContainerNode(context);
        layers.Add(layer);
        return layer;
    }

    public ILayoutContainer CreatePrimaryLayer()
    {
        ContainerNode layer = new ContainerNode(context);
        layers.Add(layer);
        primary = layer;
        primaryCount++;
        return layer;
    }

    public override void ForEachChild(Action<LayoutNode> handler)
    {
        foreach (ContainerNode layer in layers)
            handler(layer);
    }

    public override LayoutResult Measure(PdfSize availableSize)
    {
        // Needs a primary layer to exist. The other layers do not affect the size or the page
        // breaks.
        return primary.Measure(availableSize);
    }

    public override void Draw(PdfSize availableSize)
    {
        foreach (ContainerNode layer in layers)
        {
            // A non-primary layer that cannot fit is left off this page instead of breaking it.
            // The primary layer is drawn without this check.
            if (layer != primary && layer.Measure(availableSize).RequiresMoreSpace())
                continue;

            layer.Draw(availableSize);
        }
    }

    private LayerContainer CreateRaw()
    {
        return new LayerContainer(this);
    }
}
