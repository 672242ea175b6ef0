/// <summary>
/// Puts a translate node over a container; when the container is already one, the offsets add up,
/// so (5,0) and then (0,3) gives (5,3).
/// </summary>
static class TranslateOps
{
    public static ILayoutContainer Translate(this ILayoutContainer self, double offsetX, double offsetY)
    {
        // Chained offsets add up on one node.
        var container = self as TranslateNode ?? new TranslateNode(self.Context);
        container.OffsetX += offsetX;
        container.OffsetY += offsetY;
        return self.AttachChild(container);
    }
}
