/// <summary>
/// Attaches a BorderSettings node set up by the caller's action and returns it for chaining.
/// SetAllSides assigns one value to all four sides.
/// </summary>
static class SpacingExtensions
{
    public static ILayoutContainer WithSpacing(this ILayoutContainer self, System.Action<BorderSettings> action)
    {
        var container = new BorderSettings(self.Context);
        action(container);
        return self.AttachChild(container);
    }

    public static void SetAllSides(this BorderSettings self, double all)
    {
        self.Bottom = all;
        self.Top = all;
        self.Left = all;
        self.Right = all;
    }
}
