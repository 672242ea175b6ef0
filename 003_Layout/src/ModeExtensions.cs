/// <summary>
/// Attaches a new KindNode carrying a layout direction. The default and alternate helpers choose
/// LeftToRight and RightToLeft, and each call nests another node.
/// </summary>
static class ModeExtensions
{
    public static ILayoutContainer WithKind(this ILayoutContainer self, LayoutDirection mode)
    {
        return self.AttachChild(new KindNode(self.Context) { Kind = mode });
    }

    public static ILayoutContainer WithDefaultKind(this ILayoutContainer self)
    {
        return self.WithKind(LayoutDirection.LeftToRight);
    }

    public static ILayoutContainer WithAlternateKind(this ILayoutContainer self)
    {
        return self.WithKind(LayoutDirection.RightToLeft);
    }
}
