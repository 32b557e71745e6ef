/*
 * Describes one worksheet as immutable records: its position, active flag, used range, row and
 * column counts, header texts, and the tables, charts and pivot tables it holds.
 */
namespace Mimebex.Excel.Core;

/// <summary>
/// Metadata about an Excel worksheet.
/// </summary>
public record SheetMetadata
{
    public string Name { get; init; } = "";
    public int Index { get; init; }
    public bool IsActive { get; init; }
    public string? UsedRange { get; init; }
    public int RowCount { get; init; }
    public int ColCount { get; init; }
    /// <summary>
    /// Each list defaults to an empty array, so an initializer that omits it still yields an
    /// enumerable value rather than null.
    /// </summary>
    public IReadOnlyList<string> Headers { get; init; } = Array.Empty<string>();
    public IReadOnlyList<TableMetadata> Tables { get; init; } = Array.Empty<TableMetadata>();
    public IReadOnlyList<ChartMetadata> Charts { get; init; } = Array.Empty<ChartMetadata>();
    public IReadOnlyList<PivotMetadata> PivotTables { get; init; } = Array.Empty<PivotMetadata>();
}

public record TableMetadata(string Name, string Range);
public record ChartMetadata(string Name, string Type);
public record PivotMetadata(string Name, string SourceData);
