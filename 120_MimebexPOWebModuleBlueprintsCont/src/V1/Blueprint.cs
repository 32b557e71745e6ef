using System.Collections.Generic;

namespace Mimebex.PO.Web.Module.Blueprints.Contracts.V1;

/// <summary>
/// A single workbook blueprint: metadata plus the sheet content.
/// </summary>
public sealed record Blueprint
{
    /// <summary>
    /// Required members must be set in the object initializer, and the compiler rejects
    /// construction without them.
    /// </summary>
    public required string Id { get; init; }
    public required string Name { get; init; }
    public required string Category { get; init; }
    public required string ShortDescription { get; init; }
    public string Description { get; init; } = "";
    public required string Type { get; init; }
    /// <summary>
    /// Defaults to an empty list, so omitting it yields no tags rather than null.
    /// </summary>
    public IReadOnlyList<string> Tags { get; init; } = [];
    public IReadOnlyList<string> RequiredFunctions { get; init; } = [];

    /// <summary>
    /// Both default to 0, and nothing here ties them to the positions used in Cells.
    /// </summary>
    public int RowCount { get; init; }
    public int ColumnCount { get; init; }

    /// <summary>
    /// The sheet's cells (formulas included).
    /// </summary>
    public IReadOnlyList<BlueprintCell> Cells { get; init; } = [];

    /// <summary>
    /// Lambdas to install when the blueprint builds its workbook (name, formula and optional description).
    /// </summary>
    public IReadOnlyList<BlueprintLambda> Lambdas { get; init; } = [];

    /// <summary>
    /// Named ranges to install when building the workbook.
    /// </summary>
    public IReadOnlyList<BlueprintNamedRange> NamedRanges { get; init; } = [];

    /// <summary>
    /// Base64-encoded content of the original file. Empty when the blueprint ships cells instead.
    /// </summary>
    public string SourceContent { get; init; } = "";
}
