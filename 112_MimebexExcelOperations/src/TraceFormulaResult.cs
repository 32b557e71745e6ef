/*
 * Reports one cell's formula and value with its precedent and dependent cells; both lists start as
 * empty arrays rather than null.
 */
using Mimebex.Excel.Core;

namespace Mimebex.Excel.Operations;

public record TraceFormulaResult : IReportsError {
    public string Cell { get; init; } = "";
    public string? Formula { get; init; }
    public string? Value { get; init; }
    public IReadOnlyList<CellInfo> Precedents { get; init; } = Array.Empty<CellInfo>();
    public IReadOnlyList<CellInfo> Dependents { get; init; } = Array.Empty<CellInfo>();
    public string? Error { get; init; }
}
