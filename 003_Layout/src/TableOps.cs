/*
 * Lets the handler fill a new table model, then attaches the built table.
 */
using System;

static class TableOps
{
    public static void AddTable(this ILayoutContainer self, Action<TableModel> handler)
    {
        var table = new TableModel(self.Context);
        handler(table);
        self.AttachChild(table.Build());
    }
}
