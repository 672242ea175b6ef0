/*
 * Sets margins on a MarginNode. A container that already is one is reused; otherwise a new node is
 * attached. Because each setter returns that node, chaining SetLeftMargin and SetTopMargin edits
 * one node instead of nesting two.
 */
using System;

static class MarginExtensions
{
    public static ILayoutContainer SetLeadingMargins(this ILayoutContainer self, double margin)
    {
        // SetLeadingMargins(10) sets Left = 10 on a node and then Top = 10 on that same node;
        // SetTrailingMargins does the same for Right and Bottom.
        return SetTopMargin(SetLeftMargin(self, margin), margin);
    }

    public static ILayoutContainer SetLeftMargin(this ILayoutContainer self, double left)
    {
        return self.SetMargin(container => container.Left = left);
    }

    public static ILayoutContainer SetTopMargin(this ILayoutContainer self, double top)
    {
        return self.SetMargin(container => container.Top = top);
    }

    public static ILayoutContainer SetTrailingMargins(this ILayoutContainer self, double margin)
    {
        return SetBottomMargin(SetRightMargin(self, margin), margin);
    }

    public static ILayoutContainer SetRightMargin(this ILayoutContainer self, double right)
    {
        return self.SetMargin(container => container.Right = right);
    }

    public static ILayoutContainer SetBottomMargin(this ILayoutContainer self, double bottom)
    {
        return self.SetMargin(container => container.Bottom = bottom);
    }

    private static MarginNode SetMargin(this ILayoutContainer self, Action<MarginNode> setter)
    {
        var container = self as MarginNode ?? new MarginNode(self.Context);
        setter(container);
        // Reusing self works because AttachChild skips the assignment when a node is attached to
        // itself.
        return self.AttachChild(container);
    }
}
