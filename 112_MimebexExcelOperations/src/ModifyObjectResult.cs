using Mimebex.Excel.Core;

namespace Mimebex.Excel.Operations;

/// <summary>
/// Result of an operation that reshapes object bounds or attributes
/// (resize, design). Echoes the resulting snapshot so a model that just
/// changed a position or a theme sees the post-state without a re-read.
/// Only the field that matches the operation's inner target populates
/// (<see cref="Chart"/> for charts, <see cref="Table"/> for tables);
/// <see cref="Id"/> is always set on success.
/// </summary>
public record ModifyObjectResult : IReportsError
{
    /// <summary>True when the modify operation succeeded.</summary>
    public bool Success { get; init; }

    /// <summary>
    /// Human-readable summary on success; <c>null</c> on failure. Includes
    /// the deltas (e.g. <c>Chart 'foo' resized: 400x300 → 500x400.</c>)
    /// so the calling model can echo them without re-reading.
    /// </summary>
    public string? Message { get; init; }

    /// <summary>Surface-level error summary, or <c>null</c> on success.</summary>
    public string? Error { get; init; }

    /// <summary>The resized or restyled object's identifier on success.</summary>
    public string? Id { get; init; }

    /// <summary>
    /// Post-state snapshot when the inner target was
    /// <c>chart(resize)</c> or <c>chart(design)</c>; <c>null</c> otherwise
    /// and on failure. Lets a caller read back the new
    /// name/position/palette/theme in the same response.
    /// </summary>
    public ChartSnapshot? Chart { get; init; }

    /// <summary>
    /// Post-state snapshot when the inner target was
    /// <c>table(resize)</c>; <c>null</c> otherwise and on failure.
    /// </summary>
    public TableSnapshot? Table { get; init; }
}
