/*
 * Prose part of a blueprint snapshot together with its test cases; only Id, Slug and Title are
 * required, and the other strings default to empty.
 */
namespace Mimebex.PO.Web.Module.Blueprints.Contracts.V2;

public sealed record BlueprintSnapshotProseDto
{
    public required string Id { get; init; }
    public required string Slug { get; init; }
    public required string Title { get; init; }
    public string Hub { get; init; } = "";
    public IReadOnlyList<string> Tags { get; init; } = [];
    public string Description { get; init; } = "";
    public string FrontmatterTitle { get; init; } = "";
    public string Summary { get; init; } = "";
    public string Workflow { get; init; } = "";
    public string Notes { get; init; } = "";
    public IReadOnlyList<BlueprintTestCaseDto> TestCases { get; init; } = [];
    /// <summary>
    /// Each instance gets its own new empty dictionary, so unset facets read as empty rather than
    /// null.
    /// </summary>
    public IReadOnlyDictionary<string, string> Facets { get; init; } = new Dictionary<string, string>();
}

/// <summary>
/// Positional record taking four strings in this order.
/// </summary>
public sealed record BlueprintTestCaseDto(string Case, string Set, string Expect, string Tolerance);
