namespace Mimebex.Search.Models;

/// <summary>
/// Configuration options for the search index.
/// </summary>
public sealed class SearchOptions
{
    /// <summary>
    /// Default path for the Lucene.NET index files.
    /// </summary>
    public string? DefaultIndexPath { get; set; }

    /// <summary>
    /// Default maximum number of results per search. Defaults to 100.
    /// </summary>
    public int DefaultMaxResults { get; set; } = 100;

    /// <summary>
    /// Whether to automatically commit after each write operation.
    /// Set to false for better performance during bulk indexing.
    /// </summary>
    public bool AutoCommit { get; set; } = true;
}
