/*
 * Describes a lambda in prose, with its identity, text sections, unit-bearing parameters and
 * worked examples. Only Id, Slug and Title must be set, and the other members default to empty
 * strings, lists or a dictionary.
 */
namespace Mimebex.PO.Web.Module.Lambdas.Contracts.V2;

public sealed record LambdaSnapshotProseDto
{
    public required string Id { get; init; }
    public required string Slug { get; init; }
    public required string Title { get; init; }
    public string Hub { get; init; } = "";
    public IReadOnlyList<string> Tags { get; init; } = [];
    public string Description { get; init; } = "";
    public IReadOnlyList<LambdaParameterDto> Parameters { get; init; } = [];
    public IReadOnlyList<LambdaSnapshotExampleDto> Examples { get; init; } = [];
    public string Workflow { get; init; } = "";
    public string Notes { get; init; } = "";
    /// <summary>
    /// Each instance gets its own new empty dictionary, exposed through a read-only interface.
    /// </summary>
    public IReadOnlyDictionary<string, string> Facets { get; init; } = new Dictionary<string, string>();
}

public sealed record LambdaSnapshotExampleDto
{
    public string Invocation { get; init; } = "";
    public string Expected { get; init; } = "";
    /// <summary>
    /// Expected and Tolerance are plain strings, so any numeric comparison must parse them first.
    /// </summary>
    public string Tolerance { get; init; } = "";
}

public sealed record LambdaParameterDto
{
    /// <summary>
    /// All three parameter fields are required, unlike the example fields, which default to empty
    /// strings.
    /// </summary>
    public required string Name { get; init; }
    public required string Unit { get; init; }
    public required string Description { get; init; }
}
