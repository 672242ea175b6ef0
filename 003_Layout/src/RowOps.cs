/*
 * Builds a row, lets the handler configure it, then attaches it.
 */
using System;

static class RowOps
{
    public static void AddRow(this ILayoutContainer self, Action<RowSettings> handler)
    {
        var row = new RowSettings(self.Context);
        handler(row);
        self.AttachChild(row);
    }
}
