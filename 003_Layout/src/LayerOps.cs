/*
 * Lets the handler fill a new layer set, checks that exactly one primary layer was created, and
 * then attaches the set.
 */
using System;
using BitMiracle.Quaralix.Pdf.Layout;

static class LayerOps
{
    public static void AddLayers(this ILayoutContainer self, Action<LayerSet> handler)
    {
        var layers = new LayerSet(self.Context);
        handler(layers);
        if (layers.PrimaryCount != 1)
            throw new LayoutException("Layers should have exactly one primary layer. Please call the 'PrimaryLayer' method once.");

        self.AttachChild(layers);
    }
}
