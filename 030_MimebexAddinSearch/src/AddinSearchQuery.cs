/*
 * Immutable search request whose filters are all nullable; MaxResults defaults to 50 when an
 * initializer leaves it unset.
 */
using System.Collections.Generic;

namespace Mimebex.AddinSearch;

public sealed record AddinSearchQuery
{
    public string? Text { get; init; }
    public IReadOnlyList<ContentType>? ContentTypes { get; init; }
    public string? Category { get; init; }
    public IReadOnlyList<string>? Tags { get; init; }
    public IReadOnlyDictionary<string, string>? Facets { get; init; }
    public int MaxResults { get; init; } = 50;
}
