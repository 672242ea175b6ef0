/*
 * Attaches an ILayoutComponent to the container by wrapping it in a LayoutComponentNode.
 */
using BitMiracle.Quaralix.Pdf.Layout;

static class LayoutComponentExtensions
{
    public static void AddLayoutComponent(this ILayoutContainer self, ILayoutComponent component)
    {
        self.AttachChild(new LayoutComponentNode(self.Context, component));
    }
}
