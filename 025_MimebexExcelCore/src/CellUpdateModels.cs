namespace Mimebex.Excel.Core;

/// <summary>
/// One target cell and value to write.
/// </summary>
public record CellUpdate(string Address, string Value)
{
    /// <summary>True if <see cref="Value"/> starts with '=' (an Excel formula).</summary>
    public bool IsFormula => Value.StartsWith("=");

    /// <summary>
    /// Creates a <see cref="CellUpdate"/> from COM coordinates (1-based row and column).
    /// </summary>
    public static CellUpdate FromRowColumn(int row, int column, string value)
    {
        var address = GetAddress(row, column);
        return new CellUpdate(address, value);
    }

    private static string GetAddress(int row, int column)
    {
        var colName = GetColumnLetter(column);
        return colName + row;
    }

    private static string GetColumnLetter(int column)
    {
        var result = string.Empty;
        while (column > 0)
        {
            column--;
            result = ((char)('A' + column % 26)) + result;
            column /= 26;
        }
        return result;
    }
}

/// <summary>
/// A cell described relative to the selected cell.
/// </summary>
public sealed record ProposedCell(int RowOffset, int ColumnOffset, string Value);
