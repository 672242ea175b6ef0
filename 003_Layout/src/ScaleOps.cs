/// <summary>
/// Extension methods that put a scale node over a container, uniformly or along one axis. When the
/// container passed in is already a ScaleNode, its factors are multiplied instead, so 2 and then
/// 0.5 horizontally gives ScaleX 1.
/// </summary>
static class ScaleOps
{
    public static ILayoutContainer Scale(this ILayoutContainer self, double value)
    {
        return self.Scale(value, value);
    }

    public static ILayoutContainer ScaleHorizontal(this ILayoutContainer self, double value)
    {
        return self.Scale(value, 1);
    }

    public static ILayoutContainer ScaleVertical(this ILayoutContainer self, double value)
    {
        return self.Scale(1, value);
    }

    private static ILayoutContainer Scale(this ILayoutContainer self, double x, double y)
    {
        // Chained scales multiply on one node.
        var container = self as ScaleNode ?? new ScaleNode(self.Context);
        container.ScaleX *= x;
        container.ScaleY *= y;
        return self.AttachChild(container);
    }
}
