/*
 * Checks the positions the placer assigned in a table section and throws a LayoutException naming
 * the first bad cell.
 */
using BitMiracle.Quaralix.Pdf.Layout;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

internal static class CellValidator
{
    public static void Validate(this TableSection section)
    {
        ValidateCells(section.Columns.Count, section.Cells);
    }
    private static void ValidateCells(int columnCount, ICollection<TableCell> cells)
    {
        foreach (TableCell cell in cells)
        {
            // Rows get only a lower bound, and spans are not checked. With 3 columns, ColumnIndex
            // 4 gets the start-column message. ColumnIndex 3 with span 1 passes that test (3 > 3
            // is false) and fails the span test (4 > 3).
            if (cell.ColumnIndex < 0)
            {
                throw new BitMiracle.Quaralix.Pdf.Layout.LayoutException(string.Format("A cell column position should be greater than or equal to 0 but was {0}.", (object)cell.ColumnIndex));
            }
            if (cell.RowIndex < 0)
            {
                throw new BitMiracle.Quaralix.Pdf.Layout.LayoutException(string.Format("A cell row position should be greater than or equal to 0 but was {0}.", (object)cell.RowIndex));
            }
            if (cell.ColumnIndex > columnCount)
            {
                throw new BitMiracle.Quaralix.Pdf.Layout.LayoutException("Cell starts at column that does not exist. Cell info: " + DescribeCell(cell) + ".");
            }
            if (cell.ColumnIndex + cell.ColumnSpan > columnCount)
            {
                throw new BitMiracle.Quaralix.Pdf.Layout.LayoutException("Cell location is incorrect. Cell spans over columns that do not exist. Cell info: " + DescribeCell(cell) + ".");
            }
        }
    }
    /// <summary>
    /// Used in both column messages, with fields in the order row, column, row span, column span.
    /// </summary>
    internal static string DescribeCell(TableCell cell)
    {
        return string.Format("RowIndex {0}, ColumnIndex {1}, RowSpan {2}, ColumnSpan {3}", new object[4]
        {
      (object) cell.RowIndex,
      (object) cell.ColumnIndex,
      (object) cell.RowSpan,
      (object) cell.ColumnSpan
        });
    }
}
