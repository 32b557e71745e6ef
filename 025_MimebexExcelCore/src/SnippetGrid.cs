using System.Globalization;
using System.Linq;

namespace Mimebex.Excel.Core;

/// <summary>
/// One data row of a <see cref="SnippetGridTable"/>, keeping where it sits in the table.
/// </summary>
/// <param name="AuthoredRow">The 1-based spill row this row was authored at.</param>
/// <param name="Cells">One raw cell per column; empty strings are blank cells.</param>
public sealed record SnippetGridRow(int AuthoredRow, IReadOnlyList<string> Cells);

/// <summary>
/// A markdown table the user authored, parsed into the header its columns came from and the
/// per-row column lists beneath it, keeping the row each one was authored at. The row number
/// in the first column is taken off the cells.
/// </summary>
/// <param name="Headers">Raw column headers; empty strings are blank.</param>
/// <param name="Rows">The data rows, in authored order.</param>
public sealed record SnippetGridTable(IReadOnlyList<string> Headers, IReadOnlyList<SnippetGridRow> Rows)
{
    /// <summary>
    /// The non-blank cells with their position relative to the top authored row, so they can
    /// be written back at the top left of the data being changed. A blank cell is dropped
    /// here so the user's concurrent edits to that cell survive the write-back. Empty for a
    /// table with no rows.
    /// </summary>
    public IReadOnlyList<ProposedCell> PositionedCells()
    {
        if (Rows.Count == 0)
        {
            return Array.Empty<ProposedCell>();
        }

        // Offsets are taken from the first row in authored order rather than from row 1. Rows
        // authored as 3 and 5 give offsets 0 and 2.
        int top = Rows[0].AuthoredRow;
        var cells = new List<ProposedCell>();
        foreach (var row in Rows)
        {
            for (int column = 0; column < row.Cells.Count; column++)
            {
                var cell = row.Cells[column];
                // Only an empty string is skipped. SplitRow has already trimmed each cell, so a
                // cell of spaces arrives here empty too.
                if (cell.Length == 0)
                {
                    continue;
                }

                // The column index is 0-based and counts from after the removed row-number column.
                cells.Add(new ProposedCell(row.AuthoredRow - top, column, cell));
            }
        }

        return cells;
    }
}

/// <summary>
/// Reads the markdown table a user authored back into the cell values <c>SnippetCellsWriter</c>
/// laid out. The spill rectangle loses the structure the user actually worked with once it
/// becomes the model's markdown table, so adopting that output wholesale restates every row
/// and column the user never edited rather than carrying across just the change.
/// </summary>
public static class SnippetGrid
{
    /// <summary>
    /// Parses the snippet's markdown table into its headers and per-row cells. Text with no
    /// table in it reads as an empty grid, with no headers and no rows.
    /// </summary>
    public static SnippetGridTable Parse(string? snippetMarkdown)
    {
        if (string.IsNullOrWhiteSpace(snippetMarkdown))
        {
            return Empty;
        }

        var headers = new List<string>();
        var rows = new List<SnippetGridRow>();
        bool haveHeader = false;
        // Splitting on '\n' leaves any '\r' at the end of a line; SplitRow trims it off.
        foreach (var line in snippetMarkdown.Split('\n'))
        {
            var cells = SplitRow(line);
            if (cells is null)
            {
                continue;
            }

            if (!haveHeader)
            {
                // The first table row is the header. Its first cell is the corner above the row
                // numbers and is dropped.
                headers.AddRange(cells.Skip(1));
                haveHeader = true;
                continue;
            }

            // A numberless or non-numeric first cell falls outside the spill rectangle, which
            // runs top-left to bottom-right, so dropping such a row never loses a genuine
            // value.
            if (!int.TryParse(cells[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int authoredRow))
            {
                continue;
            }

            // Row numbers need not be consecutive. The authored number is kept, so gaps left by
            // skipped blank rows survive.
            rows.Add(new SnippetGridRow(authoredRow, cells.Skip(1).ToArray()));
        }

        // A header with no data rows still yields a table, which is distinct from the shared empty
        // grid.
        return headers.Count == 0 && rows.Count == 0 ? Empty : new SnippetGridTable(headers, rows);
    }

    private static readonly SnippetGridTable Empty = new(Array.Empty<string>(), Array.Empty<SnippetGridRow>());

    // One line's cells, or null when the line is not a markdown table row. A trailing empty
    // segment from the closing pipe is dropped, so an authored blank cell still reads as one,
    // an empty string, rather than as a missing column.
    private static IReadOnlyList<string>? SplitRow(string line)
    {
        var trimmed = line.Trim();
        if (!trimmed.StartsWith('|'))
        {
            return null;
        }

        var segments = trimmed.Split('|');
        int end = segments.Length;
        // For "| a | b |", Split gives "", " a ", " b ", "". The leading segment is always dropped
        // by starting at index 1, and the trailing one is dropped here.
        if (end > 1 && segments[^1].Trim().Length == 0)
        {
            end--;
        }

        // A line that is only "|" has no cells. "||" still gives one empty cell.
        if (end <= 1)
        {
            return null;
        }

        var cells = new string[end - 1];
        for (int i = 1; i < end; i++)
        {
            cells[i - 1] = segments[i].Trim();
        }

        // The separator row holds only dashes, colons and spaces, with at least one dash,
        // which sets it apart from any row of data, including one whose cells are all empty.
        return IsSeparatorRow(cells) ? null : cells;
    }

    private static bool IsSeparatorRow(IReadOnlyList<string> cells)
    {
        bool sawDash = false;
        foreach (var cell in cells)
        {
            // Empty cells are passed over, so a separator with an empty corner cell still
            // qualifies.
            if (cell.Length == 0)
            {
                continue;
            }

            foreach (char character in cell)
            {
                switch (character)
                {
                    case '-':
                        sawDash = true;
                        break;
                    case ' ':
                    case ':':
                        break;
                    default:
                        return false;
                }
            }
        }

        return sawDash;
    }
}
