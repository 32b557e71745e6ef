using System.Diagnostics.Contracts;

namespace Mimebex.Calc.Core;

/// <summary>
/// The complete, self-contained input to a calculate call. Carries every sheet, lambda, named range and
/// additional function the engine needs to resolve references; the engine holds no state between calls
/// and asks the caller for nothing mid-flight.
/// </summary>
public sealed record CalcWorkbookContext
{
    /// <summary>Convenience singleton for engines and callers that have no sheets to supply.</summary>
    public static CalcWorkbookContext Empty { get; } = new();

    /// <summary>Workbook sheets. The engine clones cells internally — values produced by a recalculation
    /// appear on <see cref="CalcWorkbook"/> but never mutate these instances.</summary>
    public IReadOnlyList<CalcSheet> Sheets { get; init; } = [];

    /// <summary>Lambdas, both top-level and those attached to named ranges, keyed by their defined name.</summary>
    public IReadOnlyList<CalcLambdaDefinition> Lambdas { get; init; } = [];

    /// <summary>Workbook-scope defined names. Scope is not enforced — the first match wins.</summary>
    public IReadOnlyList<CalcNamedRange> NamedRanges { get; init; } = [];

    /// <summary>Functions available beyond the engine's built-ins. Each evaluation builds a per-engine lookup once.</summary>
    public IReadOnlyList<CalcFunction> Functions { get; init; } = [];

    /// <summary>
    /// Workspace position from the originating app, passed through to downstream tooling. Not consumed by
    /// the open-source engine itself.
    /// </summary>
    public CalcAnchor Anchor { get; init; } = new(0, 0);

    /// <summary>Host-supplied feature flags and dependencies — see <see cref="CalcOptions"/>.</summary>
    public CalcOptions Options { get; init; } = CalcOptions.Default;

    /// <summary>Convenience: returns a <see cref="CalcWorkbook"/> view of the same content with no computed values.</summary>
    [Pure]
    public CalcWorkbook ToWorkbook() => new(Sheets, Lambdas, NamedRanges);
}
