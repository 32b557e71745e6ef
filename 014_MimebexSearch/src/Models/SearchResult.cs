namespace Mimebex.Search.Models;

/// <summary>
/// The result of a search query.
/// </summary>
/// <typeparam name="TDocument">The document type.</typeparam>
public sealed record SearchResult<TDocument>(
    IReadOnlyList<SearchHit<TDocument>> Hits,
    int TotalCount,
    TimeSpan SearchTime)
    where TDocument : Abstractions.ISearchDocument
{
    /// <summary>
    /// An empty result set.
    /// </summary>
    public static SearchResult<TDocument> Empty => new([], 0, TimeSpan.Zero);
}
