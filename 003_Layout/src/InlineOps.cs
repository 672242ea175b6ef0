/*
 * Lets the handler fill a new inline container, then attaches its settings node as this
 * container's child.
 */
using System;
using BitMiracle.Quaralix.Pdf.Layout;

static class InlineOps
{
    public static void AddInline(this ILayoutContainer self, Action<InlineContainer> handler)
    {
        var container = new InlineContainer(self.Context);
        handler(container);
        self.AttachChild(container.InlineSettings);
    }
}
