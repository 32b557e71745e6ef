namespace Mimebex.Excel.Core;

/// <summary>
/// A zero-allocation rectangular range of cells in an Excel worksheet.
///
/// COM coordinates: 1-based indices.
/// </summary>
public readonly record struct CellRange(CellAddress Start, CellAddress End)
{
    /// <summary>
    /// Parses an A1-style range (e.g. "A1:C10" or "B3") into a CellRange.
    /// </summary>
    public static CellRange Parse(string a1Range)
    {
        var parts = a1Range.Split(':');
        var start = CellAddress.Parse(parts[0]);
        var end = parts.Length > 1 ? CellAddress.Parse(parts[1]) : start;
        return new CellRange(start, end);
    }

    /// <summary>
    /// Attempts to parse an A1-style range into a CellRange.
    /// </summary>
    public static bool TryParse(string a1Range, out CellRange result)
    {
        result = default;
        if (string.IsNullOrEmpty(a1Range)) return false;

        var parts = a1Range.Split(':');
        if (!CellAddress.TryParse(parts[0], out var start)) return false;

        if (parts.Length > 1)
        {
            if (!CellAddress.TryParse(parts[1], out var end)) return false;
            result = new CellRange(start, end);
        }
        else
        {
            result = new CellRange(start, start);
        }
        return true;
    }

    public bool Contains(CellAddress address)
        => address.Row >= Start.Row && address.Row <= End.Row
           && address.Column >= Start.Column && address.Column <= End.Column;

    public int RowCount => End.Row - Start.Row + 1;
    public int ColumnCount => End.Column - Start.Column + 1;

    /// <summary>
    /// Normalizes the range so Start is top-left and End is bottom-right.
    /// </summary>
    public CellRange Normalized()
        => new(
            new CellAddress(Math.Min(Start.Column, End.Column), Math.Min(Start.Row, End.Row)),
            new CellAddress(Math.Max(Start.Column, End.Column), Math.Max(Start.Row, End.Row)));

    public string ToA1()
        => Start == End ? Start.ToA1() : $"{Start.ToA1()}:{End.ToA1()}";

    public override string ToString() => ToA1();
}
