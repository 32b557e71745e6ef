using System.Text.Json.Serialization;

namespace Mimebex.Calc.Core;

/// <summary>
/// Represents the output of a full workbook recalculation. Sheets, overridden cell values (and the bindings
/// that produced them), and any faults encountered are surfaced explicitly so callers do not need to inspect
/// individual cells to discover problems.
/// </summary>
public sealed record CalcWorkbook(
    IReadOnlyList<CalcSheet> Sheets,
    IReadOnlyList<CalcLambdaDefinition> Lambdas,
    IReadOnlyList<CalcNamedRange> NamedRanges)
{
    /// <summary>
    /// String descriptions of any faults encountered during recalculation, kept for display-shaped consumers.
    /// Use <see cref="Faults"/> for structured fault information.
    /// </summary>
    public IReadOnlyList<string> Errors { get; init; } = [];

    /// <summary>
    /// Structured faults encountered during recalculation. Failures that are episodic rather than fatal
    /// (a missing sheet, an unresolvable name) are recorded here so the rest of the workbook still returns.
    /// </summary>
    [JsonIgnore]
    public IReadOnlyList<CalcFault> Faults { get; init; } = [];

    /// <summary>
    /// True when no problem prevented the engine from producing a result at all. Individual cells may still
    /// carry an evaluation error.
    /// </summary>
    public bool Success { get; init; } = true;

    /// <summary>
    /// Largest row number the engine wrote to, across every consumed sheet. Drives viewport bounds and
    /// step-by-step worksheet filtering.
    /// </summary>
    public int MaxRow { get; init; }

    /// <summary>
    /// Largest column number the engine wrote to, across every consumed sheet.
    /// </summary>
    public int MaxColumn { get; init; }
}
