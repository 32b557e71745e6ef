using System.Text;

namespace Mimebex.Excel.Core;

/// <summary>
/// Renders a rectangle of already-formatted cell values as the same two-dimensional markdown
/// table <see cref="SnippetGrid"/> parses: a column-letter header row, a separator, then one
/// row per non-blank array row, numbered by its 1-based spill row. Blank spill rows are left
/// out, and the numbers on the remaining rows keep their real positions. A grid that is blank
/// end to end writes to an empty string.
/// </summary>
public static class SnippetCellsWriter
{
    /// <summary>
    /// Writes the given rows of formatted values. Each inner list is one spill row; a cell is
    /// blank when its value is null or empty, which writes as an empty cell.
    /// </summary>
    /// <param name="rows">Row-major cell values, in spill order; row <c>i</c> is spill row <c>i + 1</c>.</param>
    /// <returns>The markdown table, or an empty string when every cell is blank.</returns>
    public static string Write(IReadOnlyList<IReadOnlyList<string>> rows)
    {
        if (rows == null || rows.Count == 0)
        {
            return string.Empty;
        }

        // Width is the longest row, so shorter rows are padded with empty cells rather than
        // shifting under the header. A null row counts as zero columns.
        int width = 0;
        foreach (var row in rows)
        {
            width = Math.Max(width, row?.Count ?? 0);
        }

        // Every row is null or empty, so there are no columns to head and nothing is written.
        if (width == 0)
        {
            return string.Empty;
        }

        var sb = new StringBuilder();

        // The corner of the "rows * columns" table sits over the spill-row numbers.
        sb.Append("|    |");
        for (int c = 1; c <= width; c++)
        {
            sb.Append(' ').Append(CellAddress.ColumnToLetters(c)).Append(" |");
        }

        // The separator gets one dash cell per column, so it has the same column count as the
        // header row.
        sb.Append("\n|----|");
        for (int c = 0; c < width; c++)
        {
            sb.Append("---|");
        }

        int writtenRows = 0;
        for (int r = 0; r < rows.Count; r++)
        {
            var row = rows[r];
            if (IsBlank(row))
            {
                // A blank spill row is skipped; the numbers on the other rows locate the gap.
                // It is not counted as a written row, so a grid that is blank end to end still
                // writes to an empty string.
                continue;
            }

            writtenRows++;
            // The number is the 1-based spill row, not a running count. If the second list is
            // blank and skipped, the third list still writes as row 3.
            sb.Append("\n| ").Append(r + 1).Append(" |");
            for (int c = 0; c < width; c++)
            {
                // A null or empty value reads as blank, which the parser treats as empty.
                string cell = c < row!.Count ? SnippetText.Sanitize(row[c]) : string.Empty;
                sb.Append(' ').Append(cell).Append(" |");
            }
        }

        // A header and separator with no data row under them is not returned.
        return writtenRows == 0 ? string.Empty : sb.ToString();
    }

    private static bool IsBlank(IReadOnlyList<string> row)
    {
        if (row == null || row.Count == 0)
        {
            return true;
        }

        foreach (var cell in row)
        {
            if (!string.IsNullOrWhiteSpace(cell))
            {
                return false;
            }
        }

        return true;
    }
}
