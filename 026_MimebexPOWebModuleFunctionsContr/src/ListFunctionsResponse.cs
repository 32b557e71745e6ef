/*
 * Immutable response record listing categories and the function names in each category; every
 * property has a default, so an empty response needs no initializers.
 */
namespace Mimebex.PO.Web.Module.Functions.Contracts.V1;

public sealed record ListFunctionsResponse
{
    public IReadOnlyList<string> Categories { get; init; } = Array.Empty<string>();
    /// <summary>
    /// The property is init-only, but the dictionary itself can still be modified after
    /// construction.
    /// </summary>
    public IDictionary<string, IReadOnlyList<string>> FunctionsByCategory { get; init; } = new Dictionary<string, IReadOnlyList<string>>();
    public int TotalCount { get; init; } = 0;
    public string? NextToken { get; init; } = null;
}
