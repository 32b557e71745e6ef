namespace Mimebex.Excel.Blueprints.Core.Dtos;

/// <summary>
/// The filters a client pushes down when listing workbooks — free text together with a category, tags, and function tags.
/// </summary>
/// <param name="Query">Filter by keyword, or null for no filter.</param>
/// <param name="Category">Narrow the result by category, or null for all.</param>
/// <param name="Tags">Narrow to workbooks whose tags contain all of these, or null for all.</param>
/// <param name="Functions">Narrow to workbooks whose function tags contain all of these, or null for all.</param>
/// <poco/>
public record BlueprintSearchQuery(
    string? Query = null,
    string? Category = null,
    IReadOnlyList<string>? Tags = null,
    IReadOnlyList<string>? Functions = null);
