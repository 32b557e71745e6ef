namespace Mimebex.Excel.Blueprints.Core.Dtos;

/// <summary>
/// A listing of the workbooks a registry holds — what a client browses to find one to fetch.
/// </summary>
/// <param name="Blueprints">One entry per workbook, in registry order.</param>
/// <param name="TotalCount">The size of the full catalogue, not the listing.</param>
/// <poco/>
public record BlueprintListResult(IReadOnlyList<BlueprintSummary> Blueprints, int TotalCount);
