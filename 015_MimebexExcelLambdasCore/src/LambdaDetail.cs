using System.Collections.Generic;

namespace Mimebex.Excel.Lambdas.Core;

/// <summary>
/// Caller-facing detail for a registered Excel LAMBDA definition.
/// </summary>
public sealed record LambdaDetail
{
    /// <summary>Structured listing entry for this definition.</summary>
    public required LambdaListing Listing { get; init; }
    /// <summary>Longer body text about the definition.</summary>
    public string Description { get; init; } = "";
    /// <summary>Recommended authoring workflow for this definition.</summary>
    public string Workflow { get; init; } = "";
    /// <summary>Human notes about behavior, limits, or installation concerns.</summary>
    public string Notes { get; init; } = "";
    /// <summary>Structured parameter metadata.</summary>
    public IReadOnlyList<LambdaParameterDoc> Parameters { get; init; } =
        [];
    /// <summary>Structured usage examples.</summary>
    public IReadOnlyList<LambdaExample> Examples { get; init; } = [];
    /// <summary>Workbook definition Lambdas carried by the helper.</summary>
    public IReadOnlyList<Mimebex.Excel.Core.NamedRange> Entries { get; init; } =
        [];
    /// <summary>Concatenated reference document for fallback reading.</summary>
    public string Markdown { get; init; } = "";
}
