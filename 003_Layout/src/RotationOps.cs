/// <summary>
/// Fluent rotation helpers. RotateLeft and RotateRight add -1 or +1 to a turn node's Turns, and
/// Rotate adds degrees to a rotate node's Angle. When called on a node of that kind, the amounts
/// sum on it.
/// </summary>
static class RotationOps
{
    public static ILayoutContainer RotateLeft(this ILayoutContainer self)
    {
        return self.Turn(-1);
    }

    public static ILayoutContainer RotateRight(this ILayoutContainer self)
    {
        return self.Turn(1);
    }

    public static ILayoutContainer Rotate(this ILayoutContainer self, double angle)
    {
        var container = self as RotateNode ?? new RotateNode(self.Context);
        container.Angle += angle;
        return self.AttachChild(container);
    }

    private static ILayoutContainer Turn(this ILayoutContainer self, int turns)
    {
        // Chained turns add up on one node.
        var container = self as TurnNode ?? new TurnNode(self.Context);
        container.Turns += turns;
        return self.AttachChild(container);
    }
}
