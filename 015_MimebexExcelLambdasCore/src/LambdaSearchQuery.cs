using System.Collections.Generic;

namespace Mimebex.Excel.Lambdas.Core;

/// <summary>
/// Discovery query for Excel LAMBDA definitions. The query lets callers search by
/// descriptive text, category, or tag before selecting a specific <see cref="LambdaItem"/>.
/// </summary>
public sealed record LambdaSearchQuery
{
    /// <summary>
    /// Optional text matched against Excel-facing names, descriptions, formula names,
    /// tags, parameters, examples, and cell notes.
    /// </summary>
    public string? Text { get; init; }
    /// <summary>Optional category filter. Matching is case-insensitive.</summary>
    public string? Category { get; init; }
    /// <summary>Optional tag filters. A definition must contain every supplied tag.</summary>
    public IReadOnlyList<string>? Tags { get; init; }
    /// <summary>Gets a value indicating whether the query contains no filtering criteria.</summary>
    public bool IsEmpty =>
        string.IsNullOrWhiteSpace(Text) &&
        string.IsNullOrWhiteSpace(Category) &&
        (Tags is null || Tags.Count == 0);
}
