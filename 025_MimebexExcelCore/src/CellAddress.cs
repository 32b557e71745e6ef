namespace Mimebex.Excel.Core;

/// <summary>
/// A zero-allocation cell address in an Excel worksheet.
///
/// COM coordinates: Column=1 for A, Row=1 for row 1. All values are 1-based.
/// </summary>
public readonly record struct CellAddress(int Column, int Row) : IComparable<CellAddress>
{
    /// <summary>A1-style column letters for this address.</summary>
    public string ColumnLetters => ColumnToLetters(Column);

    /// <summary>
    /// Parses an A1-style address (e.g. "B3") into a CellAddress.
    /// </summary>
    public static CellAddress Parse(string a1Address)
    {
        ArgumentNullException.ThrowIfNull(a1Address);
        if (!TryParse(a1Address, out var result))
            throw new FormatException($"'{a1Address}' is not a valid cell address.");
        return result;
    }

    /// <summary>
    /// Attempts to parse an A1-style address into a CellAddress.
    /// </summary>
    public static bool TryParse(string a1Address, out CellAddress result)
    {
        result = default;
        if (string.IsNullOrEmpty(a1Address)) return false;

        int col = 0;
        int row = 0;
        int i = 0;

        // Parse column letters
        while (i < a1Address.Length && char.IsLetter(a1Address[i]))
        {
            col = col * 26 + (char.ToUpper(a1Address[i]) - 'A' + 1);
            i++;
        }

        // Parse row digits
        while (i < a1Address.Length && char.IsDigit(a1Address[i]))
        {
            row = row * 10 + (a1Address[i] - '0');
            i++;
        }

        if (i != a1Address.Length || col <= 0 || row <= 0)
            return false;

        result = new CellAddress(col, row);
        return true;
    }

    public string ToA1() => ColumnToLetters(Column) + Row;

    /// <summary>
    /// Offsets this address by the given row and column deltas.
    /// </summary>
    public CellAddress Offset(int rowDelta, int colDelta)
        => new(Math.Max(1, Column + colDelta), Math.Max(1, Row + rowDelta));

    public int CompareTo(CellAddress other)
    {
        int rowCmp = Row.CompareTo(other.Row);
        return rowCmp != 0 ? rowCmp : Column.CompareTo(other.Column);
    }

    public override string ToString() => ToA1();

    internal static string ColumnToLetters(int columnNumber)
    {
        var result = string.Empty;
        while (columnNumber > 0)
        {
            columnNumber--;
            result = ((char)('A' + columnNumber % 26)) + result;
            columnNumber /= 26;
        }
        return result;
    }

    internal static int LettersToColumn(string letters)
    {
        int col = 0;
        var upper = letters.ToUpperInvariant();
        for (int i = 0; i < upper.Length; i++)
        {
            col = col * 26 + (upper[i] - 'A' + 1);
        }
        return col;
    }
}
