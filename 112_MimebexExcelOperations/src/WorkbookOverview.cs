/*
 * Summarises one workbook by name and path with its sheet metadata and named ranges; strings and
 * lists default to empty.
 */
using Mimebex.Excel.Core;

namespace Mimebex.Excel.Operations;

public record WorkbookOverview : IReportsError {
    public string Name { get; init; } = "";
    public string Path { get; init; } = "";
    public IReadOnlyList<SheetMetadata> Sheets { get; init; } = Array.Empty<SheetMetadata>();
    public IReadOnlyList<NamedRange> NamedRanges { get; init; } = Array.Empty<NamedRange>();
    public string? Error { get; init; }
}
