using System.Collections.Generic;
using Mimebex.Excel.Core;

namespace Mimebex.Excel.Operations;

/// <summary>
/// Result of <see cref="IOperationExecutor.ReadRangesAsync"/>. Mirrors the
/// per-range SINGLE path: same data sources, no cell cap. <see cref="Error"/>
/// is reserved for container-level issues (e.g. failure resolving all refs);
/// per-range errors are carried inside the entries.
/// </summary>
public record ReadRangesResult : IReportsError
{
    /// <summary>One entry per requested range, in input order.</summary>
    public IReadOnlyList<RangeData> Ranges { get; init; } = System.Array.Empty<RangeData>();

    /// <summary>Container-level error summary, or <c>null</c> on success.</summary>
    public string? Error { get; init; }
}
