/*
 * Fluent padding helpers. Each adds its value to the chosen sides of a padding node and attaches
 * that node. When the call is made on a padding node, that node is reused, so repeated calls sum
 * up instead of replacing earlier values.
 */
using System;

static class PaddingOps
{
    public static ILayoutContainer Padding(this ILayoutContainer self, double value)
    {
        // Every setter adds rather than assigns: Padding(5) followed by PaddingLeft(3) on the same
        // node gives Left 8 and 5 on the other sides.
        return self.SetPadding(p => { p.Left += value; p.Top += value; p.Right += value; p.Bottom += value; });
    }

    public static ILayoutContainer PaddingHorizontal(this ILayoutContainer self, double value)
    {
        return self.SetPadding(p => { p.Left += value; p.Right += value; });
    }

    public static ILayoutContainer PaddingVertical(this ILayoutContainer self, double value)
    {
        return self.SetPadding(p => { p.Top += value; p.Bottom += value; });
    }

    public static ILayoutContainer PaddingTop(this ILayoutContainer self, double value)
    {
        return self.SetPadding(p => p.Top += value);
    }

    public static ILayoutContainer PaddingBottom(this ILayoutContainer self, double value)
    {
        return self.SetPadding(p => p.Bottom += value);
    }

    public static ILayoutContainer PaddingLeft(this ILayoutContainer self, double value)
    {
        return self.SetPadding(p => p.Left += value);
    }

    public static ILayoutContainer PaddingRight(this ILayoutContainer self, double value)
    {
        return self.SetPadding(p => p.Right += value);
    }

    private static PaddingNode SetPadding(this ILayoutContainer self, Action<PaddingNode> setter)
    {
        // Chained padding calls add up on one node.
        var container = self as PaddingNode ?? new PaddingNode(self.Context);
        setter(container);
        return self.AttachChild(container);
    }
}
