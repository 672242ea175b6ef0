/// <summary>
/// Creates ColumnSettings, lets the caller configure them, then attaches them; nothing chains
/// after.
/// </summary>
static class ScopedExtensions
{
    public static void Configure(this ILayoutContainer self, System.Action<ColumnSettings> action)
    {
        var container = new ColumnSettings(self.Context);
        action(container);
        self.AttachChild(container);
    }
}
