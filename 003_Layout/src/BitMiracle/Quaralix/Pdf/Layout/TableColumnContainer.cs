using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// Defines the columns of a table.
/// </summary>
/// <seealso cref="Table.ColumnsDefinition(System.Action{TableColumnContainer})"/>
public sealed class TableColumnContainer
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly List<TableColumnDefinition> _columns = new();

    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal TableColumnContainer()
    {
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal List<TableColumnDefinition> Columns => _columns;

    /// <summary>
    /// Adds a column with a constant width.
    /// </summary>
    /// <param name="width">The width in points.</param>
    public void ConstantColumn(double width)
    {
        _columns.Add(new TableColumnDefinition(width, 0));
    }

    /// <summary>
    /// Adds a column that takes a share of the width left by the constant columns.
    /// </summary>
    /// <param name="size">The share; columns get the width left in proportion to their shares.</param>
    public void RelativeColumn(double size = 1)
    {
        _columns.Add(new TableColumnDefinition(0, size));
    }
}
