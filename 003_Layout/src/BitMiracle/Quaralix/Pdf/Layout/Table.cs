using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// A table: columns, cells in rows, and a header and footer that repeat on every page the table
/// spans.
/// </summary>
/// <seealso cref="LayoutContainer.Table(Action{Table})"/>
public sealed class Table
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TableModel _model;

    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal Table(TableModel model)
    {
        _model = model;
    }

    /// <summary>
    /// Defines the columns of the table.
    /// </summary>
    /// <param name="handler">The handler that adds the columns.</param>
    /// <exception cref="ArgumentNullException"><paramref name="handler"/> is <c>null</c>.</exception>
    public void ColumnsDefinition(Action<TableColumnContainer> handler)
    {
        Guard.NotNull(handler, nameof(handler));
        _model.DefineColumns(handler);
    }

    /// <summary>
    /// Adds cells to the header, which repeats at the top of every page the table spans.
    /// </summary>
    /// <param name="handler">The handler that adds the cells.</param>
    /// <exception cref="ArgumentNullException"><paramref name="handler"/> is <c>null</c>.</exception>
    public void Header(Action<TableCellContainer> handler)
    {
        _model.ConfigureHeader(handler);
    }

    /// <summary>
    /// Adds cells to the footer, which repeats at the bottom of every page the table spans.
    /// </summary>
    /// <param name="handler">The handler that adds the cells.</param>
    /// <exception cref="ArgumentNullException"><paramref name="handler"/> is <c>null</c>.</exception>
    public void Footer(Action<TableCellContainer> handler)
    {
        _model.ConfigureFooter(handler);
    }

    /// <summary>
    /// Adds a cell to the table body.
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
        return _model.AddRow(cell => cell.SetPosition(row, column, rowSpan, columnSpan)).Container;
    }
}
