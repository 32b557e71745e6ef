namespace Mimebex.Excel.Operations;

/// <summary>
/// Snapshot of a workbook's structural metadata: name, sheets, defined
/// names, and table catalog.
/// </summary>
public sealed record VbaWorkbookInfo
{
    public string? Name { get; init; }
    /// <summary>
    /// Defaults to empty, like Names; the table catalog lives per sheet in VbaSheetInfo.Tables.
    /// </summary>
    public IReadOnlyList<VbaSheetInfo> Sheets { get; init; } = [];
    public IReadOnlyList<VbaNameInfo> Names { get; init; } = [];
}

/// <summary>Metadata for one worksheet.</summary>
public sealed record VbaSheetInfo(string? Name, string? CodeName, bool IsChart)
{
    public IReadOnlyList<VbaTableInfo> Tables { get; init; } = [];
}

/// <summary>Metadata for one ListObject.</summary>
public sealed record VbaTableInfo(string? Name, IReadOnlyList<string?> Columns);
