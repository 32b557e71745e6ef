using Mimebex.Excel.Core;

namespace Mimebex.Excel.Operations;

/// <summary>Result of <see cref="IOperationExecutor.ReadRangeAsync"/>.</summary>
public record ReadRangeResult : IReportsError
{
    /// <summary>The requested range address (relative or A1).</summary>
    public string Range { get; init; } = "";

    /// <summary>Resolved sheet name; nullable when the range was unresolved.</summary>
    public string? SheetName { get; init; }

    /// <summary>The grid, or <c>null</c> when <see cref="Error"/> is set.</summary>
    public RangeData? Grid { get; init; }

    /// <summary>Surface-level error summary, or <c>null</c> on success.</summary>
    public string? Error { get; init; }
}
