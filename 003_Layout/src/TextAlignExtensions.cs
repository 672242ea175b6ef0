/*
 * Sets horizontal or vertical alignment on an AlignmentNode. A container that already is one is
 * reused, so AlignCenter().AlignMiddle() yields one node holding both values. Horizontal helpers
 * use PdfTextAlign values and vertical helpers use PdfVerticalAlign values.
 */
using System;
using BitMiracle.Quaralix.Pdf;

static class TextAlignExtensions
{
    public static ILayoutContainer AlignLeft(this ILayoutContainer self)
    {
        return set(self, a => a.HorizontalAlignment = PdfTextAlign.Left);
    }

    public static ILayoutContainer AlignCenter(this ILayoutContainer self)
    {
        return set(self, a => a.HorizontalAlignment = PdfTextAlign.Center);
    }

    public static ILayoutContainer AlignRight(this ILayoutContainer self)
    {
        return set(self, a => a.HorizontalAlignment = PdfTextAlign.Right);
    }

    public static ILayoutContainer AlignTop(this ILayoutContainer self)
    {
        return set(self, a => a.VerticalAlignment = PdfVerticalAlign.Top);
    }

    public static ILayoutContainer AlignMiddle(this ILayoutContainer self)
    {
        return set(self, a => a.VerticalAlignment = PdfVerticalAlign.Center);
    }

    public static ILayoutContainer AlignBottom(this ILayoutContainer self)
    {
        return set(self, a => a.VerticalAlignment = PdfVerticalAlign.Bottom);
    }

    private static AlignmentNode set(this ILayoutContainer self, Action<AlignmentNode> setter)
    {
        var container = self as AlignmentNode ?? new AlignmentNode(self.Context);
        setter(container);
        // Because the node is reused, a later call overwrites that axis: AlignLeft().AlignRight()
        // leaves Right.
        return self.AttachChild(container);
    }
}
