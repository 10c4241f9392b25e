/*
 * Small helpers over FarPoint Spread sheets. They turn off protection on every sheet, map each
 * cell text in a range to its column index, and set or empty a single cell's value.
 */
using FarPoint.Win.Spread;
using System.Collections.Generic;

namespace FarPointHelper
{
    public static class SheetViewHelper
    {
        public static void UnprotectSpread(FpSpread spread)
        {
            foreach (SheetView sheet in spread.Sheets)
            {
                sheet.Protect = false;
            }
        }

        /// <summary>
        /// Maps the text of each non-empty cell in the range to its column index; -1 as a last index
        /// means the sheet's last row or column.
        /// </summary>
        public static Dictionary<string, int> FindTagColDic(SheetView sheet, int firstRow, int lastRow, int firstColumn, int lastColumn)
        {
            // Counts stop at the last used row or column, so a sheet whose last used row is the
            // tenth gives Count 10, and lastRow becomes 9 in the 0-based indexing.
            if (lastRow == -1)
            {
                lastRow = sheet.Rows.Count - 1;
            }
            if (lastColumn == -1)
            {
                lastColumn = sheet.Columns.Count - 1;
            }
            Dictionary<string, int> dict = new Dictionary<string, int>();
            // Both bounds are inclusive.
            for (int i = firstRow; i <= lastRow; i++)
            {
                for (int j = firstColumn; j <= lastColumn; j++)
                {
                    object val = sheet.Cells[i, j].Value;
                    if (val != null)
                    {
                        // Values are keyed by their ToString, so the number 5 and the text "5"
                        // share one key. When a text repeats, the last cell scanned wins, which is
                        // the rightmost one on the lowest row.
                        dict[val.ToString()] = j;
                    }
                }
            }
            return dict;
        }

        public static void ClearValue(Cell cell)
        {
            // Setting null empties the cell instead of writing an empty string.
            cell.Value = null;
        }

        public static void ValueAssignment(Cell cell, object value)
        {
            cell.Value = value;
        }
    }
}
