namespace Mimebex.Excel.Blueprints.Core;

/// <summary>
/// Result of a blueprint search query.
/// </summary>
public record BlueprintSearchResult(
    IReadOnlyList<BlueprintSummary> Blueprints,
    int TotalCount
);
