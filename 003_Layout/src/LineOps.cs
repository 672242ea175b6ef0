/// <summary>
/// Attaches a line node of the given thickness to a container, vertical when the flag is true and
/// horizontal otherwise.
/// </summary>
static class LineOps
{
    public static LineSettings AddHorizontalLine(this ILayoutContainer self, double thickness)
    {
        return self.AttachChild(new LineSettings(false, thickness));
    }

    public static LineSettings AddVerticalLine(this ILayoutContainer self, double thickness)
    {
        return self.AttachChild(new LineSettings(true, thickness));
    }
}
