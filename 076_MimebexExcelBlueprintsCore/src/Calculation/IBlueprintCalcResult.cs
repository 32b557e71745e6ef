namespace Mimebex.Excel.Blueprints.Core.Calculation;

/// <summary>
/// Abstraction for calculation results.
/// </summary>
public interface IBlueprintCalcResult
{
    /// <summary>
    /// Source blueprint markdown, if any.
    /// </summary>
    string? SourceContent { get; }
    /// <summary>
    /// Blueprint id, if any.
    /// </summary>
    string? Id { get; }
    /// <summary>
    /// Name of the blueprint.
    /// </summary>
    string? Name { get; }
    /// <summary>
    /// Category of the blueprint.
    /// </summary>
    string? Category { get; }
    /// <summary>
    /// Set of named ranges found in the blueprint to be loaded before calculation.
    /// </summary>
    IReadOnlyList<BlueprintNamedRange> NamedRanges { get; }
    /// <summary>
    /// Set of lambdas found in the blueprint to be loaded before calculation.
    /// </summary>
    IReadOnlyList<BlueprintLambdaRef> Lambdas { get; }
    /// <summary>
    /// A snapshot of cell state after calculation.
    /// </summary>
    IReadOnlyList<BlueprintCellData> Cells { get; }
    /// <summary>
    /// Any errors encountered in parsing, loading names, lambdas, or calculation.
    /// </summary>
    IReadOnlyList<string> Errors { get; }
    /// <summary>
    /// Whether calculation finished with no errors, and calculated cell values populated.
    /// </summary>
    bool Success { get; }

    /// <summary>
    /// Get cell state for row/column addressing.
    /// </summary>
    /// <param name="row">1-based row</param>
    /// <param name="column">1-based column</param>
    /// <returns>cell state</returns>
    BlueprintCellData? GetCell(int row, int column);
}
