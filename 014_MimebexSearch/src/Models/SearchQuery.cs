namespace Mimebex.Search.Models;

/// <summary>
/// Represents a search query with optional filters and pagination.
/// </summary>
public sealed record SearchQuery
{
    /// <summary>
    /// The full-text search term. Supports Lucene query syntax (AND, OR, NOT, wildcards).
    /// </summary>
    public string? Text { get; init; }

    /// <summary>
    /// Specific fields to search in. If null, searches all text fields.
    /// </summary>
    public IReadOnlyList<string>? Fields { get; init; }

    /// <summary>
    /// Key-value filters applied as AND conditions. Keys are field names, values are match terms.
    /// Example: [("category", "electronics"), ("status", "active")]
    /// </summary>
    public IReadOnlyDictionary<string, string>? Filters { get; init; }

    /// <summary>
    /// Maximum number of results to return. Defaults to 100.
    /// </summary>
    public int MaxResults { get; init; } = 100;

    /// <summary>
    /// Number of results to skip (for pagination).
    /// </summary>
    public int Skip { get; init; }

    /// <summary>
    /// Minimum relevance score threshold. Results below this score are excluded.
    /// Set to 0 (default) to include all results.
    /// </summary>
    public float MinScore { get; init; }

    /// <summary>
    /// Enables fuzzy matching for typo tolerance. This builds a dedicated fuzzy query
    /// (fuzzy or exact term plus prefix term per word) instead of the classic Lucene query syntax,
    /// so quotes, asterisks, slashes and other operator characters typed into
    /// <see cref="Text"/> are matched literally rather than parsed as syntax.
    /// </summary>
    public bool FuzzyMatch { get; init; }

    /// <summary>
    /// Creates a simple text query.
    /// </summary>
    public static SearchQuery ForText(string text) => new() { Text = text };

    /// <summary>
    /// Creates a query that matches all documents with no filters, sorted by relevance.
    /// </summary>
    public static SearchQuery MatchAll => new();
}
