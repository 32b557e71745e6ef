using Mimebex.Excel.Core;

namespace Mimebex.Excel.Operations;

public record WriteCellsResult : IReportsError {
    public bool Success { get; init; }
    public string? Range { get; init; }
    /// <summary>
    /// Stored, not computed from Range, so it can differ from the range size.
    /// </summary>
    public int CellsWritten { get; init; }
    /// <summary>
    /// Separate from the single Error below; defaults to empty rather than null.
    /// </summary>
    public IReadOnlyList<string> Errors { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Addresses of cells that were non-empty in the target range BEFORE any
    /// writes from this batch were applied. Lets callers (the LLM, in
    /// particular) detect when a write would have clobbered pre-existing
    /// content - for example a stale value sitting in a cell that an
    /// auto-merge fill drew down into. Empty when the range had no rows or
    /// columns to write, or when writes never ran (early validation
    /// failure).
    /// </summary>
    public IReadOnlyList<string> OccupiedCells { get; init; } = Array.Empty<string>();

    public string? Error { get; init; }
}
