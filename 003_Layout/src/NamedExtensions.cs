/// <summary>
/// Places a NamedNode in front of the content that follows. Named marks it as an element, while
/// ComponentExtensions passes false for its debugger-only labels.
/// </summary>
static class NamedExtensions
{
    public static ILayoutContainer Named(this ILayoutContainer self, string name)
    {
        return self.NamedWithFlag(name, true);
    }

    internal static ILayoutContainer NamedWithFlag(this ILayoutContainer self, string name, bool isElement)
    {
        return self.AttachChild(new NamedNode(self.Context, name, isElement));
    }
}
