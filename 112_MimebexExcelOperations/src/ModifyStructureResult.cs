using Mimebex.Excel.Core;

namespace Mimebex.Excel.Operations;

/// <summary>
/// Result of a structural-mutation operation (table append/format/remove,
/// shape add/format/delete/order/copy). Reports success/failure plus a
/// human-readable message that summarises what changed (or why nothing did).
/// </summary>
public record ModifyStructureResult : IReportsError
{
    /// <summary>True when the operation succeeded.</summary>
    public bool Success { get; init; }

    /// <summary>
    /// Human-readable summary of the change. Populated on success; null on
    /// failure. Mirrors the structured fields a per-sheet ReadSheet would
    /// surface (count of changed rows, applied toggles, etc.) so that a
    /// caller that just performed a mutation can echo a precise summary
    /// without re-reading.
    /// </summary>
    public string? Message { get; init; }

    /// <summary>Surface-level error summary, or null on success.</summary>
    public string? Error { get; init; }
}
