namespace Mimebex.Excel.Core.Snapshots.Wire;

/// <summary>
/// Wire-format DTO for non-cell workbook state (per-sheet state, named ranges).
/// </summary>
public sealed record ExcelStateSnapshotDto
{
    /// <summary>
    /// Both lists default to empty arrays, so they are non-null when not assigned.
    /// </summary>
    public IReadOnlyList<SheetStateDto> Sheets { get; init; } = Array.Empty<SheetStateDto>();

    public IReadOnlyList<NamedRangeDto> Names { get; init; } = Array.Empty<NamedRangeDto>();
}
