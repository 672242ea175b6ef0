/*
 * Gives each cell of a table section an Order number, in enumeration order, and a grid position. A
 * cell with its row or column set keeps that index, and the missing one is filled with 0. A cell
 * with neither set goes to the first spot that fits the column count and overlaps no placed cell.
 * The search scans rightward from the last placed cell, then row by row downward. The placed list
 * is the only overlap reference and is pruned as it grows.
 */
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Layout;
using System;
using System.Collections.Generic;
using System.Linq;

internal static partial class CellPlacer
{
    public static void PlaceCells(this TableSection section)
    {
        Place(section.Columns.Count, section.Cells);
    }
    private static void Place(int columnCount, ICollection<TableCell> cells)
    {
        PlacementState state = new PlacementState();
        List<TableCell> placed = new List<TableCell>();
        state.lastPlaced = new ValueTuple<int, int>(0, 0);
        int order = 0;
        foreach (TableCell cell in cells)
        {
            cell.Order = order;
            order = order + 1;
            // Pruning starts only once more than max(columnCount, 16) cells are placed, for
            // example 17 with 3 columns. It keeps the cells that still reach the last placed row
            // or go below it, which are the rows where the next candidates begin. The cached
            // filter reads state.lastPlaced when it runs, so it always uses the current value.
            if (placed.Count > Math.Max(columnCount, 16))
            {
                placed = Enumerable.ToList<TableCell>(Enumerable.Where<TableCell>(placed, state.overlapFilter ?? (state.overlapFilter = new Func<TableCell, bool>(state.ExtendsBelowLast))));
            }
            ApplyDefaultPosition(cell);
            // Fixed cells are added without an overlap check and become the new scan start.
            if (HasFixedPosition(cell))
            {
                placed.Add(cell);
                state.lastPlaced = new ValueTuple<int, int>(cell.ColumnIndex, cell.RowIndex);
            }
            else
            {
                // If ColumnSpan exceeds columnCount, no candidate passes the width test, so the
                // cell is neither moved nor added.
                foreach (ValueTuple<int, int> candidate in EnumerateCandidatePositions(columnCount, state.lastPlaced))
                {
                    int column = candidate.Item1;
                    int row = candidate.Item2;
                    if (column + cell.ColumnSpan <= columnCount)
                    {
                        cell.ColumnIndex = column;
                        cell.RowIndex = row;
                        if (!OverlapsAny(cell, placed))
                        {
                            placed.Add(cell);
                            state.lastPlaced = new ValueTuple<int, int>(cell.ColumnIndex, cell.RowIndex);
                            break;
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Yields the rest of the start row from the start column, then whole rows below it. With 3
    /// columns and start (1, 4) it gives (1,4), (2,4), (0,5), (1,5), (2,5), (0,6) and so on, for up
    /// to 1,000,000 rows.
    /// </summary>
    private static IEnumerable<ValueTuple<int, int>> EnumerateCandidatePositions(int columnCount, ValueTuple<int, int> start)
    {
        for (int column = start.Item1; column < columnCount; ++column)
        {
            yield return new ValueTuple<int, int>(column, start.Item2);
        }
        for (int row = 0; row < 1000000; ++row)
        {
            int rowIndex = start.Item2 + 1 + row;
            for (int column = 0; column < columnCount; ++column)
            {
                yield return new ValueTuple<int, int>(column, rowIndex);
            }
        }
    }
    private static bool OverlapsAny(TableCell cell, List<TableCell> placed)
    {
        foreach (TableCell other in placed)
        {
            if (cell.Overlaps(other))
                return true;
        }

        return false;
    }

    /// <summary>
    /// The rectangles are half-open: a cell at column 0 with span 2 and another at column 2 do not
    /// overlap, as 2 &gt; 2 is false.
    /// </summary>
    private static bool Overlaps(this TableCell cell, TableCell other)
    {
        return cell.ColumnIndex < other.ColumnIndex + other.ColumnSpan && cell.ColumnIndex + cell.ColumnSpan > other.ColumnIndex && (cell.RowIndex < other.RowIndex + other.RowSpan && cell.RowSpan + cell.RowIndex > other.RowIndex);
    }

    private static void ApplyDefaultPosition(this TableCell cell)
    {
        bool rowMissing = !cell.IsRowSet();
        bool columnMissing = !cell.IsColumnSet();
        // With neither index set, nothing is filled in and the automatic search decides both.
        if (rowMissing & columnMissing)
            return;
        if (rowMissing)
            cell.RowIndex = 0;
        if (columnMissing)
            cell.ColumnIndex = 0;
    }
    private static bool HasFixedPosition(this TableCell cell)
    {
        return cell.IsRowSet() && cell.IsColumnSet();
    }
    private sealed class PlacementState
    {
        public ValueTuple<int, int> lastPlaced;
        public Func<TableCell, bool> overlapFilter;

        public bool ExtendsBelowLast(TableCell cell)
        {
            return cell.RowIndex + cell.RowSpan > this.lastPlaced.Item2;
        }
    }
}
