using Mimebex.Search.Models;

namespace Mimebex.Search.Abstractions;

/// <summary>
/// Represents a searchable index over a collection of <typeparamref name="TDocument"/>.
/// Implementations are responsible for converting documents to/from the
/// underlying storage format (e.g., Lucene fields).
/// </summary>
/// <typeparam name="TDocument">The document type being indexed.</typeparam>
public interface ISearchIndex<TDocument> : IDisposable where TDocument : ISearchDocument
{
    /// <summary>
    /// Adds or updates a document in the index using its <see cref="ISearchDocument.Id"/>
    /// as the unique key.
    /// </summary>
    void Index(TDocument document);

    /// <summary>
    /// Adds or updates multiple documents in a single batch operation.
    /// </summary>
    void IndexMany(IEnumerable<TDocument> documents);

    /// <summary>
    /// Removes a document from the index by its unique ID.
    /// </summary>
    void Remove(string id);

    /// <summary>
    /// Executes a search query against the index and returns matching documents.
    /// </summary>
    SearchResult<TDocument> Search(SearchQuery query);

    /// <summary>
    /// Retrieves a single document by its unique ID, or null if not found.
    /// </summary>
    TDocument? GetById(string id);

    /// <summary>
    /// Flushes any pending uncommitted changes to disk.
    /// Called automatically after writes when AutoCommit = true.
    /// </summary>
    void Commit();

    /// <summary>
    /// Gets the count of documents stored in the index.
    /// </summary>
    int Count { get; }
}
