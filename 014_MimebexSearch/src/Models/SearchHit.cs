namespace Mimebex.Search.Models;

/// <summary>
/// A single search result hit.
/// </summary>
/// <typeparam name="TDocument">The document type.</typeparam>
public sealed record SearchHit<TDocument>(TDocument Document, float Score)
    where TDocument : Abstractions.ISearchDocument;
