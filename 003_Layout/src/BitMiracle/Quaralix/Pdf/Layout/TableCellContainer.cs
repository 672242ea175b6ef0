using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// Adds cells to a table header or footer.
/// </summary>
/// <seealso cref="Table.Header(System.Action{TableCellContainer})"/>
/// <seealso cref="Table.Footer(System.Action{TableCellContainer})"/>
public sealed class TableCellContainer
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly DocumentContext _document;
    private readonly ICollection<TableCell> _cells;

    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal TableCellContainer(DocumentContext document, ICollection<TableCell> cells)
    {
        _document = document;
        _cells = cells;
    }

    /// <summary>
    /// Adds a cell.
    /// </summary>
    /// <param name="row">The zero-based row of the cell, or <c>null</c>.</param>
    /// <param name="column">The zero-based column of the cell, or <c>null</c>.</param>
    /// <param name="rowSpan">The number of rows the cell spans.</param>
    /// <param name="columnSpan">The number of columns the cell spans.</param>
    /// <returns>The container for the cell content.</returns>
    /// <remarks>
    /// A cell with neither row nor column goes to the next free place after the cell added before
    /// it; a cell with only one of them gets 0 for the other.
    /// </remarks>
    public LayoutContainer Cell(int? row = null, int? column = null, int rowSpan = 1, int columnSpan = 1)
    {
        TableCell cell = new TableCell(_document);
        cell.SetPosition(row, column, rowSpan, columnSpan);
        _cells.Add(cell);
        return ((ILayoutContainer)cell).Container;
    }
}
