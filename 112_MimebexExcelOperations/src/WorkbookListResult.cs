/*
 * Lists workbooks with the active one's name, which may be null; the list defaults empty.
 */
using Mimebex.Excel.Core;

namespace Mimebex.Excel.Operations;

public record WorkbookListResult : IReportsError {
    public string? ActiveWorkbook { get; init; }
    public IReadOnlyList<WorkbookInfo> Workbooks { get; init; } = Array.Empty<WorkbookInfo>();
    public string? Error { get; init; }
}
