namespace Mimebex.Excel.Operations;

/// <summary>
/// Parallel-arrays projection of an Excel range: same (row, col) index into
/// every array, same dimensions. Numbers/booleans/null surface as-is on
/// <see cref="Values"/>; everything else is string-serialised. Arrays are
/// rectangular and uniform shape. Large used ranges are bounded by
/// <see cref="IOperationExecutor.MaxReadCells"/>.
/// </summary>
public sealed record RangeData
{
    /// <summary>The address that was asked for (sheet!range or range form).</summary>
    public string Address { get; init; } = "";

    /// <summary>Resolved sheet name. Always populated on success.</summary>
    public string SheetName { get; init; } = "";

    /// <summary>
    /// Worksheet row of the grid's top-left cell; <c>1</c> for a normal
    /// <c>sheet!A1:B2</c> / <c>range="A1"</c> read. Lets a caller translate
    /// grid-relative row indices (<c>Values[0]</c>, <c>Formulas[0][0]</c>)
    /// to worksheet rows without re-resolving.
    /// </summary>
    public int OriginRow { get; init; } = 1;

    /// <summary>
    /// Worksheet column of the grid's top-left cell; <c>1</c> for a normal
    /// read. See <see cref="OriginRow"/>.
    /// </summary>
    public int OriginColumn { get; init; } = 1;

    /// <summary>
    /// 2D value grid: <c>Values[row][col]</c>. Protocol numbers, protocol
    /// booleans, or <c>null</c>; all other workbook values stringify.
    /// </summary>
    public object?[][] Values { get; init; } = System.Array.Empty<object?[]>();

    /// <summary>2D formula grid; null entry where the cell has no formula.</summary>
    public string?[][] Formulas { get; init; } = System.Array.Empty<string?[]>();

    /// <summary>2D number-format grid; null entry where unset.</summary>
    public string?[][] NumberFormats { get; init; } = System.Array.Empty<string?[]>();

    /// <summary>2D probe-text grid; null entry on cells that cannot be probed.</summary>
    public string?[][] Texts { get; init; } = System.Array.Empty<string?[]>();

    /// <summary>Convenience: true when the range bounds resolved to zero cells.</summary>
    public bool IsEmpty => Values.Length == 0;

    /// <summary>An empty grid for circuit-breaker over-cap results.</summary>
    public static RangeData Empty(string sheet, string address = "") =>
        new()
        {
            SheetName = sheet,
            Address = address,
        };
}
