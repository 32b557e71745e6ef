/*
 * Holds a search query, its matches and a separately set total count; query and matches default to
 * empty.
 */
using Mimebex.Excel.Core;

namespace Mimebex.Excel.Operations;

public record SearchResult : IReportsError {
    public string Query { get; init; } = "";
    public IReadOnlyList<SearchMatch> Matches { get; init; } = Array.Empty<SearchMatch>();
    public int TotalMatches { get; init; }
    public string? Error { get; init; }
}
